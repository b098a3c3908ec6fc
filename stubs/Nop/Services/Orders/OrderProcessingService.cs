// Stand-in for nopCommerce's Nop.Services.Orders.OrderProcessingService: the shop's order operations with nopCommerce's status rules,
// order notes and events (OrderPlaced, OrderPaid, OrderRefunded, OrderStatusChanged, ShipmentSent, ShipmentDelivered).
// The stand-in sends no customer notifications, keeps no stock and ships whole orders.
using System.Globalization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Services.Events;
using Nop.Services.Shipping;

namespace Nop.Services.Orders;

/// <summary>
/// Order processing service
/// </summary>
public partial class OrderProcessingService : IOrderProcessingService
{
    #region Fields

    private readonly IEventPublisher _eventPublisher;
    private readonly IOrderService _orderService;
    private readonly IShipmentService _shipmentService;

    #endregion

    #region Ctor

    public OrderProcessingService(IEventPublisher eventPublisher,
        IOrderService orderService,
        IShipmentService shipmentService)
    {
        _eventPublisher = eventPublisher;
        _orderService = orderService;
        _shipmentService = shipmentService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Add order note
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="note">Note text</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task AddOrderNoteAsync(Order order, string note)
    {
        await _orderService.InsertOrderNoteAsync(new OrderNote
        {
            OrderId = order.Id,
            Note = note,
            DisplayToCustomer = false,
            CreatedOnUtc = DateTime.UtcNow
        });
    }

    /// <summary>
    /// Process order paid status
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task ProcessOrderPaidAsync(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);

        //raise event
        await _eventPublisher.PublishAsync(new OrderPaidEvent(order));
    }

    /// <summary>
    /// Format an amount for an order note
    /// </summary>
    /// <param name="amount">Amount</param>
    /// <returns>Amount text</returns>
    protected static string FormatAmount(decimal amount)
    {
        return amount.ToString("0.00", CultureInfo.InvariantCulture);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Places an order the host has put together (totals, tax rates, payment and shipping status set): the order starts as pending
    /// (payment pending and not yet shipped unless set); inserts the order and its items, adds the "Order placed" note,
    /// checks the order status and publishes OrderPlacedEvent (and OrderPaidEvent when it is paid already)
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="orderItems">Order items</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the placed order</returns>
    public virtual async Task<Order> PlaceOrderAsync(Order order, IList<OrderItem> orderItems)
    {
        ArgumentNullException.ThrowIfNull(order);
        ArgumentNullException.ThrowIfNull(orderItems);

        if (order.OrderGuid == Guid.Empty)
            order.OrderGuid = Guid.NewGuid();
        order.OrderStatus = OrderStatus.Pending;
        if (order.PaymentStatusId == 0)
            order.PaymentStatus = PaymentStatus.Pending;
        if (order.ShippingStatusId == 0)
            order.ShippingStatus = ShippingStatus.NotYetShipped;
        if (order.CreatedOnUtc == default)
            order.CreatedOnUtc = DateTime.UtcNow;
        if (order.PaymentStatus == PaymentStatus.Paid && !order.PaidDateUtc.HasValue)
            order.PaidDateUtc = DateTime.UtcNow;

        await _orderService.InsertOrderAsync(order);

        //generate and set custom order number
        if (string.IsNullOrEmpty(order.CustomOrderNumber))
        {
            order.CustomOrderNumber = order.Id.ToString(CultureInfo.InvariantCulture);
            await _orderService.UpdateOrderAsync(order);
        }

        foreach (var orderItem in orderItems)
        {
            orderItem.OrderId = order.Id;
            if (orderItem.OrderItemGuid == Guid.Empty)
                orderItem.OrderItemGuid = Guid.NewGuid();

            await _orderService.InsertOrderItemAsync(orderItem);
        }

        await AddOrderNoteAsync(order, "Order placed");

        //check order status
        await CheckOrderStatusAsync(order);

        //raise event
        await _eventPublisher.PublishAsync(new OrderPlacedEvent(order));

        if (order.PaymentStatus == PaymentStatus.Paid)
            await ProcessOrderPaidAsync(order);

        return order;
    }

    /// <summary>
    /// Checks order status: pending orders that are paid or shipped go to processing; paid and delivered (or not shipped) orders are complete
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task CheckOrderStatusAsync(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);

        if (order.PaymentStatus == PaymentStatus.Paid && !order.PaidDateUtc.HasValue)
        {
            //ensure that paid date is set
            order.PaidDateUtc = DateTime.UtcNow;
            await _orderService.UpdateOrderAsync(order);
        }

        if (order.OrderStatus == OrderStatus.Pending
            && (order.PaymentStatus == PaymentStatus.Authorized || order.PaymentStatus == PaymentStatus.Paid))
            await SetOrderStatusAsync(order, OrderStatus.Processing, false);

        if (order.OrderStatus == OrderStatus.Pending
            && (order.ShippingStatus == ShippingStatus.PartiallyShipped
                || order.ShippingStatus == ShippingStatus.Shipped
                || order.ShippingStatus == ShippingStatus.Delivered))
            await SetOrderStatusAsync(order, OrderStatus.Processing, false);

        //is order complete?
        if (order.OrderStatus == OrderStatus.Cancelled || order.OrderStatus == OrderStatus.Complete)
            return;

        if (order.PaymentStatus != PaymentStatus.Paid)
            return;

        //an order is complete when it is delivered, or when it needs no shipping
        var completed = order.ShippingStatus == ShippingStatus.ShippingNotRequired || order.ShippingStatus == ShippingStatus.Delivered;
        if (completed)
            await SetOrderStatusAsync(order, OrderStatus.Complete, true);
    }

    /// <summary>
    /// Sets the order status, adds an order note and publishes OrderStatusChangedEvent
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="os">New order status</param>
    /// <param name="notifyCustomer">True to notify customer (the stand-in sends no customer notifications)</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task SetOrderStatusAsync(Order order, OrderStatus os, bool notifyCustomer)
    {
        ArgumentNullException.ThrowIfNull(order);

        var prevOrderStatus = order.OrderStatus;
        if (prevOrderStatus == os)
            return;

        //set and save new order status
        order.OrderStatus = os;
        await _orderService.UpdateOrderAsync(order);

        //order notes, notifications
        await AddOrderNoteAsync(order, $"Order status has been changed to {os}");

        //raise event
        await _eventPublisher.PublishAsync(new OrderStatusChangedEvent(order, prevOrderStatus));
    }

    /// <summary>
    /// Gets a value indicating whether cancel is allowed
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>A value indicating whether cancel is allowed</returns>
    public virtual bool CanCancelOrder(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);

        return order.OrderStatus != OrderStatus.Cancelled;
    }

    /// <summary>
    /// Cancels order
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="notifyCustomer">True to notify customer (the stand-in sends no customer notifications)</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task CancelOrderAsync(Order order, bool notifyCustomer)
    {
        ArgumentNullException.ThrowIfNull(order);

        if (!CanCancelOrder(order))
            throw new InvalidOperationException("Cannot do cancel for order.");

        //cancel order
        await SetOrderStatusAsync(order, OrderStatus.Cancelled, notifyCustomer);

        //add a note
        await AddOrderNoteAsync(order, "Order has been cancelled");
    }

    /// <summary>
    /// Gets a value indicating whether order can be marked as paid
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>A value indicating whether order can be marked as paid</returns>
    public virtual bool CanMarkOrderAsPaid(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);

        if (order.OrderStatus == OrderStatus.Cancelled)
            return false;

        return order.PaymentStatus != PaymentStatus.Paid
            && order.PaymentStatus != PaymentStatus.Refunded
            && order.PaymentStatus != PaymentStatus.Voided;
    }

    /// <summary>
    /// Marks order as paid and publishes OrderPaidEvent
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task MarkOrderAsPaidAsync(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);

        if (!CanMarkOrderAsPaid(order))
            throw new InvalidOperationException("You can't mark this order as paid");

        order.PaymentStatus = PaymentStatus.Paid;
        order.PaidDateUtc = DateTime.UtcNow;
        await _orderService.UpdateOrderAsync(order);

        //add a note
        await AddOrderNoteAsync(order, "Order has been marked as paid");

        await CheckOrderStatusAsync(order);

        if (order.PaymentStatus == PaymentStatus.Paid)
            await ProcessOrderPaidAsync(order);
    }

    /// <summary>
    /// Gets a value indicating whether refund from admin panel is allowed
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>A value indicating whether refund from admin panel is allowed</returns>
    public virtual bool CanRefundOffline(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);

        if (order.OrderTotal == decimal.Zero)
            return false;

        //refund cannot be made if previously a partial refund has been already done. only other partial refund can be made in this case
        if (order.RefundedAmount > decimal.Zero)
            return false;

        return order.PaymentStatus == PaymentStatus.Paid;
    }

    /// <summary>
    /// Refunds an order (offline) and publishes OrderRefundedEvent with the order total
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task RefundOfflineAsync(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);

        if (!CanRefundOffline(order))
            throw new InvalidOperationException("You can't refund this order");

        //amout to refund
        var amountToRefund = order.OrderTotal;

        //total amount refunded
        order.RefundedAmount += amountToRefund;
        order.PaymentStatus = PaymentStatus.Refunded;
        await _orderService.UpdateOrderAsync(order);

        //add a note
        await AddOrderNoteAsync(order, $"Order has been marked as refunded. Amount = {FormatAmount(amountToRefund)}");

        //check order status
        await CheckOrderStatusAsync(order);

        //raise event
        await _eventPublisher.PublishAsync(new OrderRefundedEvent(order, amountToRefund));
    }

    /// <summary>
    /// Gets a value indicating whether partial refund from admin panel is allowed
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="amountToRefund">Amount to refund</param>
    /// <returns>A value indicating whether refund from admin panel is allowed</returns>
    public virtual bool CanPartiallyRefundOffline(Order order, decimal amountToRefund)
    {
        ArgumentNullException.ThrowIfNull(order);

        if (order.OrderTotal == decimal.Zero || amountToRefund <= decimal.Zero)
            return false;

        var canBeRefunded = order.OrderTotal - order.RefundedAmount;
        if (canBeRefunded <= decimal.Zero || amountToRefund > canBeRefunded)
            return false;

        return order.PaymentStatus == PaymentStatus.Paid || order.PaymentStatus == PaymentStatus.PartiallyRefunded;
    }

    /// <summary>
    /// Partially refunds an order (offline) and publishes OrderRefundedEvent with the amount
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="amountToRefund">Amount to refund</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task PartiallyRefundOfflineAsync(Order order, decimal amountToRefund)
    {
        ArgumentNullException.ThrowIfNull(order);

        if (!CanPartiallyRefundOffline(order, amountToRefund))
            throw new InvalidOperationException("You can't partially refund (offline) this order");

        //total amount refunded
        order.RefundedAmount += amountToRefund;

        //mark payment status as 'Refunded' if the order total amount is fully refunded
        order.PaymentStatus = order.OrderTotal == order.RefundedAmount ? PaymentStatus.Refunded : PaymentStatus.PartiallyRefunded;
        await _orderService.UpdateOrderAsync(order);

        //add a note
        await AddOrderNoteAsync(order, $"Order has been marked as partially refunded. Amount = {FormatAmount(amountToRefund)}");

        //check order status
        await CheckOrderStatusAsync(order);

        //raise event
        await _eventPublisher.PublishAsync(new OrderRefundedEvent(order, amountToRefund));
    }

    /// <summary>
    /// Send a shipment (insert it first through IShipmentService) and publish ShipmentSentEvent
    /// </summary>
    /// <param name="shipment">Shipment</param>
    /// <param name="notifyCustomer">True to notify customer (the stand-in sends no customer notifications)</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task ShipAsync(Shipment shipment, bool notifyCustomer)
    {
        ArgumentNullException.ThrowIfNull(shipment);

        var order = await _orderService.GetOrderByIdAsync(shipment.OrderId)
            ?? throw new InvalidOperationException("Order cannot be loaded");

        if (shipment.ShippedDateUtc.HasValue)
            throw new InvalidOperationException("This shipment is already shipped");

        shipment.ShippedDateUtc = DateTime.UtcNow;
        await _shipmentService.UpdateShipmentAsync(shipment);

        //the stand-in ships whole orders
        order.ShippingStatus = ShippingStatus.Shipped;
        await _orderService.UpdateOrderAsync(order);

        //add a note
        await AddOrderNoteAsync(order, $"Shipment# {shipment.Id} has been sent");

        //event
        await _eventPublisher.PublishAsync(new ShipmentSentEvent(shipment));

        //check order status
        await CheckOrderStatusAsync(order);
    }

    /// <summary>
    /// Marks a shipment as delivered and publishes ShipmentDeliveredEvent
    /// </summary>
    /// <param name="shipment">Shipment</param>
    /// <param name="notifyCustomer">True to notify customer (the stand-in sends no customer notifications)</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task DeliverAsync(Shipment shipment, bool notifyCustomer)
    {
        ArgumentNullException.ThrowIfNull(shipment);

        var order = await _orderService.GetOrderByIdAsync(shipment.OrderId)
            ?? throw new InvalidOperationException("Order cannot be loaded");

        if (!shipment.ShippedDateUtc.HasValue)
            throw new InvalidOperationException("This shipment is not shipped yet");

        if (shipment.DeliveryDateUtc.HasValue)
            throw new InvalidOperationException("This shipment is already delivered");

        shipment.DeliveryDateUtc = DateTime.UtcNow;
        await _shipmentService.UpdateShipmentAsync(shipment);

        //the order is delivered when all its shipments are
        if (!(await _shipmentService.GetShipmentsByOrderIdAsync(order.Id, delivered: false)).Any())
            order.ShippingStatus = ShippingStatus.Delivered;
        await _orderService.UpdateOrderAsync(order);

        //add a note
        await AddOrderNoteAsync(order, $"Shipment# {shipment.Id} has been delivered");

        //event
        await _eventPublisher.PublishAsync(new ShipmentDeliveredEvent(shipment));

        //check order status
        await CheckOrderStatusAsync(order);
    }

    #endregion
}

// Stand-in for nopCommerce's Nop.Services.Orders.IOrderProcessingService: the shop's order operations, each publishing nopCommerce's events.
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;

namespace Nop.Services.Orders;

/// <summary>
/// Order processing service interface
/// </summary>
public partial interface IOrderProcessingService
{
    /// <summary>
    /// Places an order the host has put together (totals, tax rates, payment and shipping status set): the order starts as pending
    /// (payment pending and not yet shipped unless set); inserts the order and its items, adds the "Order placed" note,
    /// checks the order status and publishes OrderPlacedEvent (and OrderPaidEvent when it is paid already)
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="orderItems">Order items</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the placed order</returns>
    Task<Order> PlaceOrderAsync(Order order, IList<OrderItem> orderItems);

    /// <summary>
    /// Sets the order status, adds an order note and publishes OrderStatusChangedEvent
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="os">New order status</param>
    /// <param name="notifyCustomer">True to notify customer (the stand-in sends no customer notifications)</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task SetOrderStatusAsync(Order order, OrderStatus os, bool notifyCustomer);

    /// <summary>
    /// Cancels order
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="notifyCustomer">True to notify customer (the stand-in sends no customer notifications)</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task CancelOrderAsync(Order order, bool notifyCustomer);

    /// <summary>
    /// Gets a value indicating whether order can be marked as paid
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>A value indicating whether order can be marked as paid</returns>
    bool CanMarkOrderAsPaid(Order order);

    /// <summary>
    /// Marks order as paid and publishes OrderPaidEvent
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task MarkOrderAsPaidAsync(Order order);

    /// <summary>
    /// Refunds an order (offline) and publishes OrderRefundedEvent with the order total
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task RefundOfflineAsync(Order order);

    /// <summary>
    /// Partially refunds an order (offline) and publishes OrderRefundedEvent with the amount
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="amountToRefund">Amount to refund</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task PartiallyRefundOfflineAsync(Order order, decimal amountToRefund);

    /// <summary>
    /// Send a shipment (insert it first through IShipmentService) and publish ShipmentSentEvent
    /// </summary>
    /// <param name="shipment">Shipment</param>
    /// <param name="notifyCustomer">True to notify customer (the stand-in sends no customer notifications)</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task ShipAsync(Shipment shipment, bool notifyCustomer);

    /// <summary>
    /// Marks a shipment as delivered and publishes ShipmentDeliveredEvent
    /// </summary>
    /// <param name="shipment">Shipment</param>
    /// <param name="notifyCustomer">True to notify customer (the stand-in sends no customer notifications)</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task DeliverAsync(Shipment shipment, bool notifyCustomer);
}

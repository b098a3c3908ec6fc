/*
 * Receives order and shipment events and passes each one to the matching ILexwareOfficeService
 * handler. Order events hand over the order they carry. Shipment events carry only an order id, so
 * the order is first loaded through IOrderService. Status changes are filtered: only an actual
 * change into Cancelled or Complete leads to a call, and all other statuses are ignored. Both sent
 * and delivered shipments go to the same shipped handler.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Events;
using Nop.Services.Orders;

namespace MelveVo.Plugin.Misc.LexwareOffice;

/// <summary>
/// Reagiert auf Shop-Ereignisse (Bestellung, Zahlung, Rückzahlung, Statuswechsel, Versand)
/// und leitet sie an den Lexware-Dienst weiter.
/// </summary>
public class OrderEventConsumer :
    IConsumer<OrderPlacedEvent>,
    IConsumer<OrderPaidEvent>,
    IConsumer<OrderRefundedEvent>,
    IConsumer<OrderStatusChangedEvent>,
    IConsumer<ShipmentSentEvent>,
    IConsumer<ShipmentDeliveredEvent>
{
    private readonly ILexwareOfficeService _lexwareOfficeService;
    private readonly IOrderService _orderService;

    public OrderEventConsumer(ILexwareOfficeService lexwareOfficeService, IOrderService orderService)
    {
        _lexwareOfficeService = lexwareOfficeService;
        _orderService = orderService;
    }

    public async Task HandleEventAsync(OrderPlacedEvent eventMessage)
    {
        await _lexwareOfficeService.HandleOrderPlacedAsync(eventMessage.Order);
    }

    public async Task HandleEventAsync(OrderPaidEvent eventMessage)
    {
        await _lexwareOfficeService.HandleOrderPaidAsync(eventMessage.Order);
    }

    public async Task HandleEventAsync(OrderRefundedEvent eventMessage)
    {
        // The refunded amount is passed on with the order, so the service receives the size of
        // this refund and not only the order.
        await _lexwareOfficeService.HandleOrderRefundedAsync(eventMessage.Order, eventMessage.Amount);
    }

    public async Task HandleEventAsync(OrderStatusChangedEvent eventMessage)
    {
        var order = eventMessage.Order;
        // An unchanged status returns early, so saving an order again without changing its status
        // does not repeat the cancel or complete handling. For example, Pending to Pending does
        // nothing, while Processing to Complete calls the completed handler.
        if (order == null || order.OrderStatus == eventMessage.PreviousOrderStatus)
            return;

        if (order.OrderStatus == OrderStatus.Cancelled)
            await _lexwareOfficeService.HandleOrderCancelledAsync(order);
        else if (order.OrderStatus == OrderStatus.Complete)
            await _lexwareOfficeService.HandleOrderCompletedAsync(order);
    }

    public async Task HandleEventAsync(ShipmentSentEvent eventMessage)
    {
        if (eventMessage.Shipment == null)
            return;

        // The shipment holds only the order id, so the full order has to be loaded before it can
        // be forwarded.
        var order = await _orderService.GetOrderByIdAsync(eventMessage.Shipment.OrderId);
        await _lexwareOfficeService.HandleOrderShippedAsync(order);
    }

    public async Task HandleEventAsync(ShipmentDeliveredEvent eventMessage)
    {
        if (eventMessage.Shipment == null)
            return;

        var order = await _orderService.GetOrderByIdAsync(eventMessage.Shipment.OrderId);
        // A delivery calls the same handler as sending, so an order that is both sent and
        // delivered reaches HandleOrderShippedAsync twice.
        await _lexwareOfficeService.HandleOrderShippedAsync(order);
    }
}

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
    private readonly ILexwareOfficeService _queue;
    private readonly IOrderService _orderService;

    public OrderEventConsumer(ILexwareOfficeService lexwareOfficeService, IOrderService orderService)
    {
        _queue = lexwareOfficeService;
        _orderService = orderService;
    }

    public async Task HandleEventAsync(OrderPlacedEvent eventMessage)
    {
        await _queue.HandleOrderPlacedAsync(eventMessage.Order);
    }

    public async Task HandleEventAsync(OrderPaidEvent eventMessage)
    {
        await _queue.HandleOrderPaidAsync(eventMessage.Order);
    }

    public async Task HandleEventAsync(OrderRefundedEvent eventMessage)
    {
        await _queue.HandleOrderRefundedAsync(eventMessage.Order, eventMessage.Amount);
    }

    public async Task HandleEventAsync(OrderStatusChangedEvent eventMessage)
    {
        var order = eventMessage.Order;
        if (order == null || order.OrderStatus == eventMessage.PreviousOrderStatus)
            return;

        if (order.OrderStatus == OrderStatus.Cancelled)
            await _queue.HandleOrderCancelledAsync(order);
        else if (order.OrderStatus == OrderStatus.Complete)
            await _queue.HandleOrderCompletedAsync(order);
    }

    public async Task HandleEventAsync(ShipmentSentEvent eventMessage)
    {
        if (eventMessage.Shipment == null)
            return;

        var order = await _orderService.GetOrderByIdAsync(eventMessage.Shipment.OrderId);
        await _queue.HandleOrderShippedAsync(order);
    }

    public async Task HandleEventAsync(ShipmentDeliveredEvent eventMessage)
    {
        if (eventMessage.Shipment == null)
            return;

        var order = await _orderService.GetOrderByIdAsync(eventMessage.Shipment.OrderId);
        await _queue.HandleOrderShippedAsync(order);
    }
}

// Stand-in for nopCommerce's Nop.Core.Domain.Orders.OrderStatusChangedEvent: published when an order's status has changed.
namespace Nop.Core.Domain.Orders;

/// <summary>
/// Order status changed event
/// </summary>
public partial class OrderStatusChangedEvent
{
    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="previousOrderStatus">Previous order status</param>
    public OrderStatusChangedEvent(Order order, OrderStatus previousOrderStatus)
    {
        Order = order;
        PreviousOrderStatus = previousOrderStatus;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Order
    /// </summary>
    public Order Order { get; }

    /// <summary>
    /// Previous order status
    /// </summary>
    public OrderStatus PreviousOrderStatus { get; }

    #endregion
}

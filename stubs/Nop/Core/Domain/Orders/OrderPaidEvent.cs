// Stand-in for nopCommerce's Nop.Core.Domain.Orders.OrderPaidEvent: published when an order has been marked as paid.
namespace Nop.Core.Domain.Orders;

/// <summary>
/// Order paid event
/// </summary>
public partial class OrderPaidEvent
{
    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="order">Order</param>
    public OrderPaidEvent(Order order)
    {
        Order = order;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Order
    /// </summary>
    public Order Order { get; }

    #endregion
}

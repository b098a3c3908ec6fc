// Stand-in for nopCommerce's Nop.Core.Domain.Orders.OrderPlacedEvent: published when an order has been placed.
namespace Nop.Core.Domain.Orders;

/// <summary>
/// Order placed event
/// </summary>
public partial class OrderPlacedEvent
{
    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="order">Order</param>
    public OrderPlacedEvent(Order order)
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

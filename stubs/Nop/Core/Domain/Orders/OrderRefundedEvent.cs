// Stand-in for nopCommerce's Nop.Core.Domain.Orders.OrderRefundedEvent: published when (part of) an order has been refunded.
namespace Nop.Core.Domain.Orders;

/// <summary>
/// Order refunded event
/// </summary>
public partial class OrderRefundedEvent
{
    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="amount">Amount</param>
    public OrderRefundedEvent(Order order, decimal amount)
    {
        Order = order;
        Amount = amount;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Order
    /// </summary>
    public Order Order { get; }

    /// <summary>
    /// Amount
    /// </summary>
    public decimal Amount { get; }

    #endregion
}

// Stand-in for nopCommerce's Nop.Core.Domain.Orders.GiftCardUsageHistory: the use of a gift card on an order.
namespace Nop.Core.Domain.Orders;

/// <summary>
/// Represents a gift card usage history entry
/// </summary>
public partial class GiftCardUsageHistory : BaseEntity
{
    /// <summary>
    /// Gets or sets the gift card identifier
    /// </summary>
    public int GiftCardId { get; set; }

    /// <summary>
    /// Gets or sets the order identifier
    /// </summary>
    public int UsedWithOrderId { get; set; }

    /// <summary>
    /// Gets or sets the used value (amount)
    /// </summary>
    public decimal UsedValue { get; set; }
}

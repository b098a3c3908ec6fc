// Stand-in for nopCommerce's Nop.Core.Domain.Orders.GiftCard: a gift card.
namespace Nop.Core.Domain.Orders;

/// <summary>
/// Represents a gift card
/// </summary>
public partial class GiftCard : BaseEntity
{
    /// <summary>
    /// Gets or sets a gift card coupon code
    /// </summary>
    public string GiftCardCouponCode { get; set; }
}

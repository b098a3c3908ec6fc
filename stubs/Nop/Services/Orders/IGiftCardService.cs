// Stand-in for nopCommerce's Nop.Services.Orders.IGiftCardService: gift cards and their use on orders.
using Nop.Core.Domain.Orders;

namespace Nop.Services.Orders;

/// <summary>
/// Gift card service interface
/// </summary>
public partial interface IGiftCardService
{
    /// <summary>
    /// Gets a gift card
    /// </summary>
    /// <param name="giftCardId">Gift card identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the gift card, or null</returns>
    Task<GiftCard> GetGiftCardByIdAsync(int giftCardId);

    /// <summary>
    /// Gets a gift card usage history entries
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the gift cards used on the order</returns>
    Task<IList<GiftCardUsageHistory>> GetGiftCardUsageHistoryAsync(Order order);
}

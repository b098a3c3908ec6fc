// Stand-in for nopCommerce's Nop.Services.Orders.GiftCardService: GiftCard and GiftCardUsageHistory rows.
using Nop.Core.Domain.Orders;
using Nop.Data;

namespace Nop.Services.Orders;

/// <summary>
/// Gift card service
/// </summary>
public partial class GiftCardService : IGiftCardService
{
    #region Fields

    private readonly IRepository<GiftCard> _giftCardRepository;
    private readonly IRepository<GiftCardUsageHistory> _giftCardUsageHistoryRepository;

    #endregion

    #region Ctor

    public GiftCardService(IRepository<GiftCard> giftCardRepository,
        IRepository<GiftCardUsageHistory> giftCardUsageHistoryRepository)
    {
        _giftCardRepository = giftCardRepository;
        _giftCardUsageHistoryRepository = giftCardUsageHistoryRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets a gift card
    /// </summary>
    /// <param name="giftCardId">Gift card identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the gift card, or null</returns>
    public virtual async Task<GiftCard> GetGiftCardByIdAsync(int giftCardId)
    {
        return await _giftCardRepository.GetByIdAsync(giftCardId);
    }

    /// <summary>
    /// Gets a gift card usage history entries
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the gift cards used on the order</returns>
    public virtual async Task<IList<GiftCardUsageHistory>> GetGiftCardUsageHistoryAsync(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);

        return await _giftCardUsageHistoryRepository.GetAllAsync(query => query
            .Where(history => history.UsedWithOrderId == order.Id)
            .OrderBy(history => history.Id));
    }

    #endregion
}

// Stand-in for nopCommerce's Nop.Services.Orders.RewardPointService: RewardPointsHistory rows.
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace Nop.Services.Orders;

/// <summary>
/// Reward point service
/// </summary>
public partial class RewardPointService : IRewardPointService
{
    #region Fields

    private readonly IRepository<RewardPointsHistory> _rewardPointsHistoryRepository;

    #endregion

    #region Ctor

    public RewardPointService(IRepository<RewardPointsHistory> rewardPointsHistoryRepository)
    {
        _rewardPointsHistoryRepository = rewardPointsHistoryRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets a reward points history entry
    /// </summary>
    /// <param name="rewardPointsHistoryEntryId">Reward points history entry identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the reward points history entry, or null</returns>
    public virtual async Task<RewardPointsHistory> GetRewardPointsHistoryEntryByIdAsync(int rewardPointsHistoryEntryId)
    {
        return await _rewardPointsHistoryRepository.GetByIdAsync(rewardPointsHistoryEntryId);
    }

    #endregion
}

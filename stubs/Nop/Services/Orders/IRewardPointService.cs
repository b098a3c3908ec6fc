// Stand-in for nopCommerce's Nop.Services.Orders.IRewardPointService: the reward points history.
using Nop.Core.Domain.Customers;

namespace Nop.Services.Orders;

/// <summary>
/// Reward point service interface
/// </summary>
public partial interface IRewardPointService
{
    /// <summary>
    /// Gets a reward points history entry
    /// </summary>
    /// <param name="rewardPointsHistoryEntryId">Reward points history entry identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the reward points history entry, or null</returns>
    Task<RewardPointsHistory> GetRewardPointsHistoryEntryByIdAsync(int rewardPointsHistoryEntryId);
}

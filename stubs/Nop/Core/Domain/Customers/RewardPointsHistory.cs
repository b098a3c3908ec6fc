// Stand-in for nopCommerce's Nop.Core.Domain.Customers.RewardPointsHistory: an entry of a customer's reward points.
namespace Nop.Core.Domain.Customers;

/// <summary>
/// Represents a reward point history entry
/// </summary>
public partial class RewardPointsHistory : BaseEntity
{
    /// <summary>
    /// Gets or sets the points redeemed/added
    /// </summary>
    public int Points { get; set; }

    /// <summary>
    /// Gets or sets the used amount
    /// </summary>
    public decimal UsedAmount { get; set; }
}

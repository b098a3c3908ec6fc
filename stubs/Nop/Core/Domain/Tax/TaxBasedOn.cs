// Stand-in for nopCommerce's Nop.Core.Domain.Tax.TaxBasedOn: the address taxes are based on.
namespace Nop.Core.Domain.Tax;

/// <summary>
/// Represents the tax based on
/// </summary>
public enum TaxBasedOn
{
    /// <summary>
    /// Billing address
    /// </summary>
    BillingAddress = 1,

    /// <summary>
    /// Shipping address
    /// </summary>
    ShippingAddress = 2,

    /// <summary>
    /// Default address
    /// </summary>
    DefaultAddress = 3
}

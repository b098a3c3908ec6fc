// Stand-in for nopCommerce's Nop.Core.Domain.Tax.TaxBasedOn: the address taxes are based on.
namespace Nop.Core.Domain.Tax;

/// <summary>
/// Represents the tax based on
/// </summary>
public enum TaxBasedOn
{
    /// <summary>
    /// Shipping address
    /// </summary>
    ShippingAddress = 2,

    /// <summary>
    /// Default address
    /// </summary>
    DefaultAddress = 3
}

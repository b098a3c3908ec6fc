// Stand-in for nopCommerce's Nop.Core.Domain.Tax.TaxDisplayType: whether prices are shown with or without tax.
namespace Nop.Core.Domain.Tax;

/// <summary>
/// Represents the tax display type enumeration
/// </summary>
public enum TaxDisplayType
{
    /// <summary>
    /// Including tax
    /// </summary>
    IncludingTax = 0,

    /// <summary>
    /// Excluding tax
    /// </summary>
    ExcludingTax = 10
}

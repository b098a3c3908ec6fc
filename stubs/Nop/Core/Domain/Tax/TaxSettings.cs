// Stand-in for nopCommerce's Nop.Core.Domain.Tax.TaxSettings: the tax settings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Tax;

/// <summary>
/// Tax settings
/// </summary>
public partial class TaxSettings : ISettings
{
    /// <summary>
    /// Gets or sets a tax based on
    /// </summary>
    public TaxBasedOn TaxBasedOn { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to use pickup point address (when pickup point is chosen) for tax calculation
    /// </summary>
    public bool TaxBasedOnPickupPointAddress { get; set; }

    /// <summary>
    /// Gets or sets a default address used for tax calculation
    /// </summary>
    public int DefaultTaxAddressId { get; set; }
}

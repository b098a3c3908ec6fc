// Stand-in for nopCommerce's Nop.Core.Domain.Directory.CurrencySettings: the currency settings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Directory;

/// <summary>
/// Currency settings
/// </summary>
public partial class CurrencySettings : ISettings
{
    /// <summary>
    /// Gets or sets the primary store currency identifier
    /// </summary>
    public int PrimaryStoreCurrencyId { get; set; }
}

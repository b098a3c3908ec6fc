// Stand-in for nopCommerce's Nop.Core.Domain.Directory.Country: a country.
using Nop.Core.Domain.Localization;

namespace Nop.Core.Domain.Directory;

/// <summary>
/// Represents a country
/// </summary>
public partial class Country : BaseEntity, ILocalizedEntity
{
    /// <summary>
    /// Gets or sets the name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the two letter ISO code
    /// </summary>
    public string TwoLetterIsoCode { get; set; }

    /// <summary>
    /// Gets or sets the three letter ISO code
    /// </summary>
    public string ThreeLetterIsoCode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the entity is published
    /// </summary>
    public bool Published { get; set; }

    /// <summary>
    /// Gets or sets the display order
    /// </summary>
    public int DisplayOrder { get; set; }
}

// Stand-in for nopCommerce's Nop.Core.Domain.Localization.LocaleStringResource: a localized text resource.
namespace Nop.Core.Domain.Localization;

/// <summary>
/// Represents a locale string resource
/// </summary>
public partial class LocaleStringResource : BaseEntity
{
    /// <summary>
    /// Gets or sets the language identifier
    /// </summary>
    public int LanguageId { get; set; }

    /// <summary>
    /// Gets or sets the resource name
    /// </summary>
    public string ResourceName { get; set; }

    /// <summary>
    /// Gets or sets the resource value
    /// </summary>
    public string ResourceValue { get; set; }
}

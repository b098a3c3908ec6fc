// Stand-in for nopCommerce's Nop.Core.Domain.Localization.ILocalizedEntity: marks entities whose texts may be localized.
namespace Nop.Core.Domain.Localization;

/// <summary>
/// Represents a localized entity
/// </summary>
public partial interface ILocalizedEntity
{
}

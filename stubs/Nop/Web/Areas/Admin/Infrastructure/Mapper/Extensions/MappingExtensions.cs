// Stand-in for nopCommerce's Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions (the namespace the plug-in imports).
namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;

/// <summary>
/// Represents the extensions to map entity to model and vise versa
/// </summary>
public static partial class MappingExtensions
{
}

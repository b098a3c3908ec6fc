// Stand-in for nopCommerce's Nop.Web.Framework.AreaNames: the names of the MVC areas.
namespace Nop.Web.Framework;

/// <summary>
/// Represents area names
/// </summary>
public static partial class AreaNames
{
    /// <summary>
    /// Admin area
    /// </summary>
    public const string ADMIN = "Admin";
}

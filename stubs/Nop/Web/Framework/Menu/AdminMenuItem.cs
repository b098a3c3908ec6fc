// Stand-in for nopCommerce's Nop.Web.Framework.Menu.AdminMenuItem (the namespace the plug-in imports).
namespace Nop.Web.Framework.Menu;

/// <summary>
/// Represents an item of the admin menu
/// </summary>
public partial class AdminMenuItem
{
}

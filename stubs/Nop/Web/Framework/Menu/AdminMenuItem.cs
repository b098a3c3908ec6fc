// Stand-in for nopCommerce's Nop.Web.Framework.Menu.AdminMenuItem (the namespace the plug-in imports).
namespace Nop.Web.Framework.Menu;

/// <summary>
/// Represents an item of the admin menu
/// </summary>
public partial class AdminMenuItem
{
    /// <summary>
    /// Gets or sets the system name
    /// </summary>
    public string SystemName { get; set; }

    /// <summary>
    /// Gets or sets the title
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// Gets or sets the URL
    /// </summary>
    public string Url { get; set; }
}

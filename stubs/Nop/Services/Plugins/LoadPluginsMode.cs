// Stand-in for nopCommerce's Nop.Services.Plugins.LoadPluginsMode: which plug-ins a query returns.
namespace Nop.Services.Plugins;

/// <summary>
/// Represents a mode to load plugins
/// </summary>
public enum LoadPluginsMode
{
    /// <summary>
    /// Installed only
    /// </summary>
    InstalledOnly = 10,

    /// <summary>
    /// Not installed only
    /// </summary>
    NotInstalledOnly = 20
}

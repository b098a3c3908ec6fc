// Stand-in for nopCommerce's Nop.Services.Plugins.NopPluginDefaults: file names of the plug-in system.
namespace Nop.Services.Plugins;

/// <summary>
/// Represents default values related to plugins
/// </summary>
public static partial class NopPluginDefaults
{
    /// <summary>
    /// Gets the name of the plugin description file
    /// </summary>
    public static string DescriptionFileName => "plugin.json";

    /// <summary>
    /// Gets the name of the file that lists the installed plugins (in the data directory)
    /// </summary>
    public static string PluginsInfoFileName => "plugins.json";
}

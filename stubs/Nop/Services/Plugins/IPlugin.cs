// Stand-in for nopCommerce's Nop.Services.Plugins.IPlugin: what every plug-in offers the shop.
namespace Nop.Services.Plugins;

/// <summary>
/// Interface denoting plug-in attributes that are displayed throughout the editing interface.
/// </summary>
public partial interface IPlugin
{
    /// <summary>
    /// Gets or sets the plugin descriptor
    /// </summary>
    PluginDescriptor PluginDescriptor { get; set; }

    /// <summary>
    /// Install plugin
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task InstallAsync();
}

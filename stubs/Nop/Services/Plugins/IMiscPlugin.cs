// Stand-in for nopCommerce's Nop.Services.Plugins.IMiscPlugin: the kind of the plug-ins grouped as "Misc".
namespace Nop.Services.Plugins;

/// <summary>
/// Misc plugin interface. 
/// </summary>
public partial interface IMiscPlugin : IPlugin
{
}

namespace MelveVo.Plugin.Misc.LexwareOffice;

/// <summary>
/// Represents the data that names the plugin in the file system
/// </summary>
public static class PluginData
{
    /// <summary>
    /// Gets the system name of the plugin
    /// </summary>
    public static string SystemName => PluginLog.SystemName;
}

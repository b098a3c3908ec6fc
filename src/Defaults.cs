namespace MelveVo.Plugin.Misc.LexwareOffice;

/// <summary>
/// Represents the names of the plugin folder and its controllers
/// </summary>
public static class Defaults
{
    /// <summary>
    /// Gets the plugin folder name (under ~/Plugins)
    /// </summary>
    public const string SYSTEM_NAME = "MelveVo.Misc.LexwareOffice";

    /// <summary>
    /// Gets the name of the settings controller
    /// </summary>
    public const string CONTROLLER_NAME_SETTINGS = "LexwareOfficeSettings";
}

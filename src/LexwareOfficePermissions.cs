namespace MelveVo.Plugin.Misc.LexwareOffice;

/// <summary>
/// Represents the permission system names of the plugin
/// </summary>
public static class LexwareOfficePermissions
{
    /// <summary>
    /// Gets the permission to view the Lexware Office state of orders
    /// </summary>
    public const string View = "MelveVo.LexwareOffice.View";

    /// <summary>
    /// Gets the permission to export orders and send documents to Lexware Office
    /// </summary>
    public const string Edit = "MelveVo.LexwareOffice.Edit";

    /// <summary>
    /// Gets the permission to view the Lexware Office log
    /// </summary>
    public const string ViewLog = "MelveVo.LexwareOffice.ViewLog";
}

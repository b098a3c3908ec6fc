namespace MelveVo.Plugin.Misc.LexwareOffice;

/// <summary>
/// Represents the licence state of the plugin as the licence server confirms it
/// </summary>
public enum LicenseStatus
{
    /// <summary>
    /// The licence was not confirmed (the default, so an unknown state blocks the plugin)
    /// </summary>
    Expired = 0,

    /// <summary>
    /// The trial period ended or was not confirmed
    /// </summary>
    TrialExpired = 10,

    /// <summary>
    /// The trial period was confirmed and is running
    /// </summary>
    Trial = 20,

    /// <summary>
    /// The serial number was confirmed
    /// </summary>
    Licensed = 30
}

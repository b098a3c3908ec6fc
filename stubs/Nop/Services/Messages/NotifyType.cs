// Stand-in for nopCommerce's Nop.Services.Messages.NotifyType: the kinds of admin notifications.
namespace Nop.Services.Messages;

/// <summary>
/// Notification type
/// </summary>
public enum NotifyType
{
    /// <summary>
    /// Success
    /// </summary>
    Success,

    /// <summary>
    /// Error
    /// </summary>
    Error
}

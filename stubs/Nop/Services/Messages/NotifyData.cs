// Stand-in for nopCommerce's Nop.Services.Messages.NotifyData: one admin notification.
namespace Nop.Services.Messages;

/// <summary>
/// Notification data
/// </summary>
public partial class NotifyData
{
    /// <summary>
    /// Gets or sets the message type
    /// </summary>
    public NotifyType Type { get; set; }

    /// <summary>
    /// Gets or sets the message text
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the message should not be HTML encoded
    /// </summary>
    public bool Encode { get; set; } = true;
}

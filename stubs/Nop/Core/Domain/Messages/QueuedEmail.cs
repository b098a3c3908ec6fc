// Stand-in for nopCommerce's Nop.Core.Domain.Messages.QueuedEmail: an email waiting to be sent (the stand-in keeps it as the record of what was sent).
namespace Nop.Core.Domain.Messages;

/// <summary>
/// Represents an email item
/// </summary>
public partial class QueuedEmail : BaseEntity
{
    /// <summary>
    /// Gets or sets the from property
    /// </summary>
    public string From { get; set; }

    /// <summary>
    /// Gets or sets the FromName property
    /// </summary>
    public string FromName { get; set; }

    /// <summary>
    /// Gets or sets the To property
    /// </summary>
    public string To { get; set; }

    /// <summary>
    /// Gets or sets the ToName property
    /// </summary>
    public string ToName { get; set; }

    /// <summary>
    /// Gets or sets the BCC
    /// </summary>
    public string Bcc { get; set; }

    /// <summary>
    /// Gets or sets the subject
    /// </summary>
    public string Subject { get; set; }

    /// <summary>
    /// Gets or sets the body
    /// </summary>
    public string Body { get; set; }

    /// <summary>
    /// Gets or sets the attachment file path (full file path)
    /// </summary>
    public string AttachmentFilePath { get; set; }

    /// <summary>
    /// Gets or sets the attachment file name
    /// </summary>
    public string AttachmentFileName { get; set; }

    /// <summary>
    /// Gets or sets the date and time of item creation in UTC
    /// </summary>
    public DateTime CreatedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the used email account identifier
    /// </summary>
    public int EmailAccountId { get; set; }
}

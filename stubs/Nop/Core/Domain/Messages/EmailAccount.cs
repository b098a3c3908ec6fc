// Stand-in for nopCommerce's Nop.Core.Domain.Messages.EmailAccount: an email account mail is sent from.
namespace Nop.Core.Domain.Messages;

/// <summary>
/// Represents an email account
/// </summary>
public partial class EmailAccount : BaseEntity
{
    /// <summary>
    /// Gets or sets an email address
    /// </summary>
    public string Email { get; set; }

    /// <summary>
    /// Gets or sets an email display name
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    /// Gets or sets an email host
    /// </summary>
    public string Host { get; set; }

    /// <summary>
    /// Gets or sets an email port
    /// </summary>
    public int Port { get; set; }
}

// Stand-in for nopCommerce's Nop.Core.Domain.Messages.EmailAccountSettings: the email account settings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Messages;

/// <summary>
/// Email account settings
/// </summary>
public partial class EmailAccountSettings : ISettings
{
    /// <summary>
    /// Gets or sets a store default email account identifier
    /// </summary>
    public int DefaultEmailAccountId { get; set; }
}

// Stand-in for nopCommerce's Nop.Services.Messages.IEmailAccountService: the accounts mail is sent from.
using Nop.Core.Domain.Messages;

namespace Nop.Services.Messages;

/// <summary>
/// Email account service
/// </summary>
public partial interface IEmailAccountService
{
    /// <summary>
    /// Gets an email account by identifier
    /// </summary>
    /// <param name="emailAccountId">The email account identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the email account, or null</returns>
    Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId);

    /// <summary>
    /// Gets all email accounts
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the task result contains the email accounts list</returns>
    Task<IList<EmailAccount>> GetAllEmailAccountsAsync();
}

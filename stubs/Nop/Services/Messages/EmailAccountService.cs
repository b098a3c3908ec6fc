// Stand-in for nopCommerce's Nop.Services.Messages.EmailAccountService: EmailAccount rows.
using Nop.Core.Domain.Messages;
using Nop.Data;

namespace Nop.Services.Messages;

/// <summary>
/// Email account service
/// </summary>
public partial class EmailAccountService : IEmailAccountService
{
    #region Fields

    private readonly IRepository<EmailAccount> _emailAccountRepository;

    #endregion

    #region Ctor

    public EmailAccountService(IRepository<EmailAccount> emailAccountRepository)
    {
        _emailAccountRepository = emailAccountRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets an email account by identifier
    /// </summary>
    /// <param name="emailAccountId">The email account identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the email account, or null</returns>
    public virtual async Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId)
    {
        return await _emailAccountRepository.GetByIdAsync(emailAccountId);
    }

    /// <summary>
    /// Gets all email accounts
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the task result contains the email accounts list</returns>
    public virtual async Task<IList<EmailAccount>> GetAllEmailAccountsAsync()
    {
        return await _emailAccountRepository.GetAllAsync(query => query.OrderBy(emailAccount => emailAccount.Id));
    }

    #endregion
}

// Stand-in for nopCommerce's Nop.Services.Directory.CurrencyService: Currency rows.
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Directory;

/// <summary>
/// Currency service
/// </summary>
public partial class CurrencyService : ICurrencyService
{
    #region Fields

    private readonly IRepository<Currency> _currencyRepository;

    #endregion

    #region Ctor

    public CurrencyService(IRepository<Currency> currencyRepository)
    {
        _currencyRepository = currencyRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets a currency
    /// </summary>
    /// <param name="currencyId">Currency identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the currency, or null</returns>
    public virtual async Task<Currency> GetCurrencyByIdAsync(int currencyId)
    {
        return await _currencyRepository.GetByIdAsync(currencyId);
    }

    #endregion
}

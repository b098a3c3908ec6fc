// Stand-in for nopCommerce's Nop.Services.Directory.ICurrencyService: the shop's currencies.
using Nop.Core.Domain.Directory;

namespace Nop.Services.Directory;

/// <summary>
/// Currency service interface
/// </summary>
public partial interface ICurrencyService
{
    /// <summary>
    /// Gets a currency
    /// </summary>
    /// <param name="currencyId">Currency identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the currency, or null</returns>
    Task<Currency> GetCurrencyByIdAsync(int currencyId);
}

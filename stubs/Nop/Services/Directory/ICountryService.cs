// Stand-in for nopCommerce's Nop.Services.Directory.ICountryService: the shop's countries.
using Nop.Core.Domain.Directory;

namespace Nop.Services.Directory;

/// <summary>
/// Country service interface
/// </summary>
public partial interface ICountryService
{
    /// <summary>
    /// Gets all countries
    /// </summary>
    /// <param name="languageId">Language identifier. It's used to sort countries by localized names (if specified); pass 0 to skip it</param>
    /// <param name="showHidden">A value indicating whether to show hidden records</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the countries</returns>
    Task<IList<Country>> GetAllCountriesAsync(int languageId = 0, bool showHidden = false);

    /// <summary>
    /// Gets a country 
    /// </summary>
    /// <param name="countryId">Country identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the country, or null</returns>
    Task<Country> GetCountryByIdAsync(int countryId);
}

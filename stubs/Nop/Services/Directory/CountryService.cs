// Stand-in for nopCommerce's Nop.Services.Directory.CountryService: Country rows.
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Directory;

/// <summary>
/// Country service
/// </summary>
public partial class CountryService : ICountryService
{
    #region Fields

    private readonly IRepository<Country> _countryRepository;

    #endregion

    #region Ctor

    public CountryService(IRepository<Country> countryRepository)
    {
        _countryRepository = countryRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets all countries
    /// </summary>
    /// <param name="languageId">Language identifier. It's used to sort countries by localized names (if specified); pass 0 to skip it</param>
    /// <param name="showHidden">A value indicating whether to show hidden records</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the countries</returns>
    public virtual async Task<IList<Country>> GetAllCountriesAsync(int languageId = 0, bool showHidden = false)
    {
        return await _countryRepository.GetAllAsync(query =>
        {
            if (!showHidden)
                query = query.Where(country => country.Published);

            return query.OrderBy(country => country.DisplayOrder).ThenBy(country => country.Name);
        });
    }

    /// <summary>
    /// Gets a country 
    /// </summary>
    /// <param name="countryId">Country identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the country, or null</returns>
    public virtual async Task<Country> GetCountryByIdAsync(int countryId)
    {
        return await _countryRepository.GetByIdAsync(countryId);
    }

    #endregion
}

// Stand-in for nopCommerce's Nop.Services.Localization.LanguageService: Language rows.
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Localization;

/// <summary>
/// Language service
/// </summary>
public partial class LanguageService : ILanguageService
{
    #region Fields

    private readonly IRepository<Language> _languageRepository;

    #endregion

    #region Ctor

    public LanguageService(IRepository<Language> languageRepository)
    {
        _languageRepository = languageRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets all languages
    /// </summary>
    /// <param name="showHidden">A value indicating whether to show hidden records</param>
    /// <param name="storeId">Load records allowed only in a specified store; pass 0 to load all records</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the languages</returns>
    public virtual async Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0)
    {
        return await _languageRepository.GetAllAsync(query =>
        {
            if (!showHidden)
                query = query.Where(language => language.Published);

            return query.OrderBy(language => language.DisplayOrder).ThenBy(language => language.Id);
        });
    }

    /// <summary>
    /// Gets a language
    /// </summary>
    /// <param name="languageId">Language identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the language, or null</returns>
    public virtual async Task<Language> GetLanguageByIdAsync(int languageId)
    {
        return await _languageRepository.GetByIdAsync(languageId);
    }

    #endregion
}

/*
 * Stores tax rules per store, keyed by country and by business or private customer. It also
 * resolves the rule for a given store, country and customer type.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Store-scoped tax rule store for the TaxMapping mode (country, then business/private).
/// </summary>
public interface ILexwareTaxMappingService
{
    /// <summary>
    /// With the default paging, one page returns every rule.
    /// </summary>
    Task<IPagedList<LexwareTaxMapping>> GetAllAsync(int pageIndex = 0, int pageSize = int.MaxValue);
    Task<LexwareTaxMapping> GetByIdAsync(int id);
    Task InsertAsync(LexwareTaxMapping mapping);
    Task UpdateAsync(LexwareTaxMapping mapping);
    Task DeleteAsync(LexwareTaxMapping mapping);

    /// <summary>(country, business/private) → rule, store-scoped.</summary>
    Task<LexwareTaxMapping> ResolveAsync(int storeId, int countryId, bool isBusiness);
}

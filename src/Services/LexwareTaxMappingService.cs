using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;
using Nop.Data;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Represents the store-scoped tax rules (country, then business or private customer)
/// </summary>
public class LexwareTaxMappingService : ILexwareTaxMappingService
{
    #region Fields

    private readonly IRepository<LexwareTaxMapping> _taxMappingRepository;

    #endregion

    #region Ctor

    public LexwareTaxMappingService(IRepository<LexwareTaxMapping> taxMappingRepository)
    {
        _taxMappingRepository = taxMappingRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the tax rules ordered by display order
    /// </summary>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>One page of tax rules</returns>
    public virtual async Task<IPagedList<LexwareTaxMapping>> GetAllAsync(int pageIndex = 0, int pageSize = int.MaxValue)
    {
        return await _taxMappingRepository.GetAllPagedAsync(query => query
            .OrderBy(mapping => mapping.DisplayOrder)
            .ThenBy(mapping => mapping.Id), pageIndex, pageSize);
    }

    /// <summary>
    /// Gets a tax rule
    /// </summary>
    /// <param name="id">Tax rule identifier</param>
    /// <returns>The tax rule</returns>
    public virtual async Task<LexwareTaxMapping> GetByIdAsync(int id)
    {
        return await _taxMappingRepository.GetByIdAsync(id);
    }

    /// <summary>
    /// Inserts a tax rule
    /// </summary>
    /// <param name="mapping">Tax rule</param>
    public virtual async Task InsertAsync(LexwareTaxMapping mapping)
    {
        await _taxMappingRepository.InsertAsync(mapping);
    }

    /// <summary>
    /// Updates a tax rule
    /// </summary>
    /// <param name="mapping">Tax rule</param>
    public virtual async Task UpdateAsync(LexwareTaxMapping mapping)
    {
        await _taxMappingRepository.UpdateAsync(mapping);
    }

    /// <summary>
    /// Deletes a tax rule
    /// </summary>
    /// <param name="mapping">Tax rule</param>
    public virtual async Task DeleteAsync(LexwareTaxMapping mapping)
    {
        await _taxMappingRepository.DeleteAsync(mapping);
    }

    /// <summary>
    /// Resolves the tax rule of a store, country and customer type. Store and country 0 match any, as does the customer
    /// type Any; the most specific rule wins (country before customer type before store), then the display order
    /// </summary>
    /// <param name="storeId">Store identifier</param>
    /// <param name="countryId">Country identifier</param>
    /// <param name="isBusiness">Whether the customer is a business</param>
    /// <returns>The tax rule; null when no rule matches</returns>
    public virtual async Task<LexwareTaxMapping> ResolveAsync(int storeId, int countryId, bool isBusiness)
    {
        var anyId = (int)CustomerType.Any;
        var customerTypeId = (int)(isBusiness ? CustomerType.Business : CustomerType.Private);

        var mappings = await _taxMappingRepository.GetAllAsync(query => query
            .Where(mapping => (mapping.StoreId == 0 || mapping.StoreId == storeId)
                && (mapping.CountryId == 0 || mapping.CountryId == countryId)
                && (mapping.CustomerTypeId == anyId || mapping.CustomerTypeId == customerTypeId)));

        return mappings
            .OrderByDescending(mapping => (mapping.CountryId != 0 ? 4 : 0)
                + (mapping.CustomerTypeId != anyId ? 2 : 0)
                + (mapping.StoreId != 0 ? 1 : 0))
            .ThenBy(mapping => mapping.DisplayOrder)
            .ThenBy(mapping => mapping.Id)
            .FirstOrDefault();
    }

    #endregion
}

// Stand-in for nopCommerce's Nop.Services.Stores.StoreService: Store rows.
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Stores;

/// <summary>
/// Store service
/// </summary>
public partial class StoreService : IStoreService
{
    #region Fields

    private readonly IRepository<Store> _storeRepository;

    #endregion

    #region Ctor

    public StoreService(IRepository<Store> storeRepository)
    {
        _storeRepository = storeRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets all stores
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the task result contains the stores</returns>
    public virtual async Task<IList<Store>> GetAllStoresAsync()
    {
        return await _storeRepository.GetAllAsync(query => query.OrderBy(store => store.Id));
    }

    /// <summary>
    /// Gets a store 
    /// </summary>
    /// <param name="storeId">Store identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the store, or null</returns>
    public virtual async Task<Store> GetStoreByIdAsync(int storeId)
    {
        return await _storeRepository.GetByIdAsync(storeId);
    }

    #endregion
}

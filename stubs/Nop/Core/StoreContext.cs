// Stand-in for nopCommerce's Nop.Core.StoreContext: the current store is the first store; the admin edits all stores at once.
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Core;

/// <summary>
/// Store context
/// </summary>
public partial class StoreContext : IStoreContext
{
    #region Fields

    private readonly IRepository<Store> _storeRepository;

    private Store _cachedStore;

    #endregion

    #region Ctor

    public StoreContext(IRepository<Store> storeRepository)
    {
        _storeRepository = storeRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the current store
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the task result contains the first store</returns>
    public virtual async Task<Store> GetCurrentStoreAsync()
    {
        if (_cachedStore != null)
            return _cachedStore;

        var stores = await _storeRepository.GetAllAsync(query => query.OrderBy(store => store.Id));
        _cachedStore = stores.FirstOrDefault();

        return _cachedStore;
    }

    /// <summary>
    /// Gets active store scope configuration
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the task result contains 0 (all stores): the stand-in has no store switcher</returns>
    public virtual Task<int> GetActiveStoreScopeConfigurationAsync()
    {
        return Task.FromResult(0);
    }

    #endregion
}

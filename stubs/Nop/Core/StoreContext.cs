// Stand-in for nopCommerce's Nop.Core.StoreContext: the current store is the first store; the admin's store scope is a generic
// attribute of the admin customer, read while the shop has more than one store.
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Common;

namespace Nop.Core;

/// <summary>
/// Store context
/// </summary>
public partial class StoreContext : IStoreContext
{
    #region Fields

    private readonly IGenericAttributeService _genericAttributeService;
    private readonly IRepository<Store> _storeRepository;
    private readonly IWorkContext _workContext;

    private Store _cachedStore;

    #endregion

    #region Ctor

    public StoreContext(IGenericAttributeService genericAttributeService,
        IRepository<Store> storeRepository,
        IWorkContext workContext)
    {
        _genericAttributeService = genericAttributeService;
        _storeRepository = storeRepository;
        _workContext = workContext;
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
    /// <returns>A task that represents the asynchronous operation; the task result contains the store the admin chose, or 0 (all stores)</returns>
    public virtual async Task<int> GetActiveStoreScopeConfigurationAsync()
    {
        var stores = await _storeRepository.GetAllAsync();
        if (stores.Count < 2)
            return 0;

        var storeId = await _genericAttributeService.GetAttributeAsync<int>(await _workContext.GetCurrentCustomerAsync(),
            NopCustomerDefaults.AdminAreaStoreScopeConfigurationAttribute);

        return stores.FirstOrDefault(store => store.Id == storeId)?.Id ?? 0;
    }

    #endregion
}

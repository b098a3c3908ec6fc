// Stand-in for nopCommerce's Nop.Core.IStoreContext: the store the request runs in and the admin's store scope.
using Nop.Core.Domain.Stores;

namespace Nop.Core;

/// <summary>
/// Store context
/// </summary>
public partial interface IStoreContext
{
    /// <summary>
    /// Gets the current store
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the task result contains the current store</returns>
    Task<Store> GetCurrentStoreAsync();

    /// <summary>
    /// Gets active store scope configuration
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the task result contains the store identifier; 0 for all stores</returns>
    Task<int> GetActiveStoreScopeConfigurationAsync();
}

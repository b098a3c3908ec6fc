// Stand-in for nopCommerce's Nop.Services.Stores.IStoreService: the shop's stores.
using Nop.Core.Domain.Stores;

namespace Nop.Services.Stores;

/// <summary>
/// Store service interface
/// </summary>
public partial interface IStoreService
{
    /// <summary>
    /// Gets all stores
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the task result contains the stores</returns>
    Task<IList<Store>> GetAllStoresAsync();

    /// <summary>
    /// Gets a store 
    /// </summary>
    /// <param name="storeId">Store identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the store, or null</returns>
    Task<Store> GetStoreByIdAsync(int storeId);
}

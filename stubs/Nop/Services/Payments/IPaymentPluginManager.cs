// Stand-in for nopCommerce's Nop.Services.Payments.IPaymentPluginManager: loads the payment method plug-ins.
using Nop.Core.Domain.Customers;

namespace Nop.Services.Payments;

/// <summary>
/// Represents a payment plugin manager
/// </summary>
public partial interface IPaymentPluginManager
{
    /// <summary>
    /// Load all plugins
    /// </summary>
    /// <param name="customer">Filter by customer; pass null to load all plugins</param>
    /// <param name="storeId">Filter by store; pass 0 to load all plugins</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the list of plugins</returns>
    Task<IList<IPaymentMethod>> LoadAllPluginsAsync(Customer customer = null, int storeId = 0);

    /// <summary>
    /// Load plugin by system name
    /// </summary>
    /// <param name="systemName">System name</param>
    /// <param name="customer">Filter by customer; pass null to load all plugins</param>
    /// <param name="storeId">Filter by store; pass 0 to load all plugins</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the plugin, or null</returns>
    Task<IPaymentMethod> LoadPluginBySystemNameAsync(string systemName, Customer customer = null, int storeId = 0);
}

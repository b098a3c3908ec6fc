// Stand-in for nopCommerce's Nop.Services.Payments.PaymentPluginManager: the stand-in shop's fixed list of payment methods.
using Nop.Core.Domain.Customers;

namespace Nop.Services.Payments;

/// <summary>
/// Represents a payment plugin manager implementation
/// </summary>
public partial class PaymentPluginManager : IPaymentPluginManager
{
    #region Methods

    /// <summary>
    /// Load all plugins
    /// </summary>
    /// <param name="customer">Filter by customer; pass null to load all plugins</param>
    /// <param name="storeId">Filter by store; pass 0 to load all plugins</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the list of plugins</returns>
    public virtual Task<IList<IPaymentMethod>> LoadAllPluginsAsync(Customer customer = null, int storeId = 0)
    {
        IList<IPaymentMethod> plugins = StandInPaymentMethod.All.Cast<IPaymentMethod>().ToList();

        return Task.FromResult(plugins);
    }

    /// <summary>
    /// Load plugin by system name
    /// </summary>
    /// <param name="systemName">System name</param>
    /// <param name="customer">Filter by customer; pass null to load all plugins</param>
    /// <param name="storeId">Filter by store; pass 0 to load all plugins</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the plugin, or null</returns>
    public virtual async Task<IPaymentMethod> LoadPluginBySystemNameAsync(string systemName, Customer customer = null, int storeId = 0)
    {
        if (string.IsNullOrEmpty(systemName))
            return null;

        return (await LoadAllPluginsAsync(customer, storeId))
            .FirstOrDefault(plugin => plugin.PluginDescriptor.SystemName.Equals(systemName, StringComparison.InvariantCultureIgnoreCase));
    }

    #endregion
}

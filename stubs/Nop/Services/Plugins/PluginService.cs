// Stand-in for nopCommerce's Nop.Services.Plugins.PluginService: the plug-ins of the assemblies the host passed in, installed state in plugins.json.
using Nop.Core.Domain.Customers;
using Nop.Data.Migrations;

namespace Nop.Services.Plugins;

/// <summary>
/// Represents the plugin service implementation
/// </summary>
public partial class PluginService : IPluginService
{
    #region Fields

    private readonly IMigrationManager _migrationManager;
    private readonly IServiceProvider _serviceProvider;
    private readonly PluginsInfo _pluginsInfo;

    #endregion

    #region Ctor

    public PluginService(IMigrationManager migrationManager,
        IServiceProvider serviceProvider,
        PluginsInfo pluginsInfo)
    {
        _migrationManager = migrationManager;
        _serviceProvider = serviceProvider;
        _pluginsInfo = pluginsInfo;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Check whether the descriptor passes the filters
    /// </summary>
    /// <typeparam name="TPlugin">The type of plugins to get</typeparam>
    /// <param name="descriptor">Plugin descriptor</param>
    /// <param name="loadMode">Load plugins mode</param>
    /// <param name="group">Plugin group; null for all</param>
    /// <returns>True when the descriptor passes</returns>
    protected virtual bool FilterDescriptor<TPlugin>(PluginDescriptor descriptor, LoadPluginsMode loadMode, string group)
    {
        if (!typeof(TPlugin).IsAssignableFrom(descriptor.PluginType))
            return false;

        if (loadMode == LoadPluginsMode.InstalledOnly && !descriptor.Installed
            || loadMode == LoadPluginsMode.NotInstalledOnly && descriptor.Installed)
            return false;

        return string.IsNullOrEmpty(group) || group.Equals(descriptor.Group, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Get a plugin descriptor by the system name, whatever its state
    /// </summary>
    /// <param name="systemName">Plugin system name</param>
    /// <returns>Plugin descriptor</returns>
    protected virtual PluginDescriptor GetDescriptor(string systemName)
    {
        return _pluginsInfo.PluginDescriptors
            .FirstOrDefault(descriptor => descriptor.SystemName.Equals(systemName, StringComparison.InvariantCultureIgnoreCase))
            ?? throw new ArgumentException($"Plugin '{systemName}' is not known", nameof(systemName));
    }

    #endregion

    #region Methods

    /// <summary>
    /// Get plugin descriptors
    /// </summary>
    /// <typeparam name="TPlugin">The type of plugins to get</typeparam>
    /// <param name="loadMode">Filter by load plugins mode</param>
    /// <param name="customer">Filter by customer; pass null to load all records</param>
    /// <param name="storeId">Filter by store; pass 0 to load all records</param>
    /// <param name="group">Filter by plugin group; pass null to load all records</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the plugin descriptors</returns>
    public virtual Task<IList<PluginDescriptor>> GetPluginDescriptorsAsync<TPlugin>(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly,
        Customer customer = null, int storeId = 0, string group = null) where TPlugin : class, IPlugin
    {
        IList<PluginDescriptor> descriptors = _pluginsInfo.PluginDescriptors
            .Where(descriptor => FilterDescriptor<TPlugin>(descriptor, loadMode, group))
            .ToList();

        return Task.FromResult(descriptors);
    }

    /// <summary>
    /// Get a plugin descriptor by the system name
    /// </summary>
    /// <typeparam name="TPlugin">The type of plugin to get</typeparam>
    /// <param name="systemName">Plugin system name</param>
    /// <param name="loadMode">Load plugins mode</param>
    /// <param name="customer">Filter by customer; pass null to load all records</param>
    /// <param name="storeId">Filter by store; pass 0 to load all records</param>
    /// <param name="group">Filter by plugin group; pass null to load all records</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the plugin descriptor</returns>
    public virtual async Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName,
        LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly,
        Customer customer = null, int storeId = 0, string group = null) where TPlugin : class, IPlugin
    {
        return (await GetPluginDescriptorsAsync<TPlugin>(loadMode, customer, storeId, group))
            .FirstOrDefault(descriptor => descriptor.SystemName.Equals(systemName, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// Get plugins
    /// </summary>
    /// <typeparam name="TPlugin">The type of plugins to get</typeparam>
    /// <param name="loadMode">Filter by load plugins mode</param>
    /// <param name="customer">Filter by customer; pass null to load all records</param>
    /// <param name="storeId">Filter by store; pass 0 to load all records</param>
    /// <param name="group">Filter by plugin group; pass null to load all records</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the plugins</returns>
    public virtual async Task<IList<TPlugin>> GetPluginsAsync<TPlugin>(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly,
        Customer customer = null, int storeId = 0, string group = null) where TPlugin : class, IPlugin
    {
        return (await GetPluginDescriptorsAsync<TPlugin>(loadMode, customer, storeId, group))
            .Select(descriptor => descriptor.Instance<TPlugin>(_serviceProvider))
            .ToList();
    }

    /// <summary>
    /// Install a plugin as nopCommerce does: its assembly's installation migrations, then the plugin's InstallAsync; then it is marked as installed
    /// </summary>
    /// <param name="systemName">Plugin system name</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task InstallPluginAsync(string systemName)
    {
        var descriptor = GetDescriptor(systemName);
        if (descriptor.Installed)
            return;

        _migrationManager.ApplyUpMigrations(descriptor.ReferencedAssembly, MigrationProcessType.Installation);
        await descriptor.Instance<IPlugin>(_serviceProvider).InstallAsync();

        descriptor.Installed = true;
        _pluginsInfo.Save();
    }

    #endregion
}

// Stand-in for nopCommerce's Nop.Services.Plugins.PluginDescriptor: what the shop knows of a plug-in (read from its plugin.json).
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Nop.Services.Plugins;

/// <summary>
/// Represents a plugin descriptor
/// </summary>
public partial class PluginDescriptor
{
    #region Ctor

    public PluginDescriptor()
    {
    }

    /// <summary>
    /// Create the descriptor of a plugin type
    /// </summary>
    /// <param name="pluginType">Plugin type</param>
    public PluginDescriptor(Type pluginType) : this()
    {
        PluginType = pluginType;
        SystemName = pluginType.Assembly.GetName().Name;
        FriendlyName = SystemName;
        Version = pluginType.Assembly.GetName().Version?.ToString();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Create the descriptor of a plugin type: the plugin.json beside its assembly, as nopCommerce reads it, else the assembly name
    /// </summary>
    /// <param name="pluginType">Plugin type</param>
    /// <returns>Plugin descriptor</returns>
    public static PluginDescriptor FromPluginType(Type pluginType)
    {
        var descriptor = new PluginDescriptor(pluginType);

        var directory = Path.GetDirectoryName(pluginType.Assembly.Location);
        var file = string.IsNullOrEmpty(directory) ? null : Path.Combine(directory, NopPluginDefaults.DescriptionFileName);
        if (file == null || !File.Exists(file))
            return descriptor;

        var description = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        if (description == null)
            return descriptor;

        descriptor.SystemName = string.IsNullOrEmpty(description.SystemName) ? descriptor.SystemName : description.SystemName;
        descriptor.FriendlyName = string.IsNullOrEmpty(description.FriendlyName) ? descriptor.SystemName : description.FriendlyName;
        descriptor.Group = description.Group;
        descriptor.Version = description.Version ?? descriptor.Version;
        descriptor.Author = description.Author;
        descriptor.Description = description.Description;

        return descriptor;
    }

    /// <summary>
    /// Get the instance of the plugin
    /// </summary>
    /// <typeparam name="TPlugin">Type of the plugin</typeparam>
    /// <param name="serviceProvider">Services to create the plugin from; null for the engine's</param>
    /// <returns>Plugin instance</returns>
    public virtual TPlugin Instance<TPlugin>(IServiceProvider serviceProvider = null) where TPlugin : class, IPlugin
    {
        serviceProvider ??= EngineContext.Current.Resolve<IServiceProvider>();

        var instance = serviceProvider.GetService(PluginType) ?? ActivatorUtilities.CreateInstance(serviceProvider, PluginType);
        if (instance is not TPlugin typedInstance)
            return null;

        typedInstance.PluginDescriptor = this;

        return typedInstance;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the plugin group
    /// </summary>
    public virtual string Group { get; set; }

    /// <summary>
    /// Gets or sets the plugin friendly name
    /// </summary>
    public virtual string FriendlyName { get; set; }

    /// <summary>
    /// Gets or sets the plugin system name
    /// </summary>
    public virtual string SystemName { get; set; }

    /// <summary>
    /// Gets or sets the version
    /// </summary>
    public virtual string Version { get; set; }

    /// <summary>
    /// Gets or sets the author
    /// </summary>
    public virtual string Author { get; set; }

    /// <summary>
    /// Gets or sets the description
    /// </summary>
    public virtual string Description { get; set; }

    /// <summary>
    /// Gets or sets the value indicating whether plugin is installed
    /// </summary>
    public virtual bool Installed { get; set; }

    /// <summary>
    /// Gets or sets the type of the plugin class
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public virtual Type PluginType { get; set; }

    /// <summary>
    /// Gets the assembly of the plugin
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public virtual Assembly ReferencedAssembly => PluginType?.Assembly;

    #endregion
}

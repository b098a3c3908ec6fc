// Stand-in for nopCommerce's Nop.Services.Plugins.PluginsInfo: the known plug-ins and which of them are installed (kept in plugins.json).
using System.Reflection;
using System.Text.Json;

namespace Nop.Services.Plugins;

/// <summary>
/// Represents the information about plugins
/// </summary>
public partial class PluginsInfo
{
    #region Fields

    private readonly string _filePath;
    private readonly object _locker = new();

    #endregion

    #region Ctor

    /// <summary>
    /// Create the information of the plugins in the assemblies
    /// </summary>
    /// <param name="filePath">Path of the file that lists the installed plugins</param>
    /// <param name="pluginAssemblies">Plugin assemblies</param>
    public PluginsInfo(string filePath, IEnumerable<Assembly> pluginAssemblies)
    {
        _filePath = filePath;

        PluginDescriptors = pluginAssemblies
            .SelectMany(assembly => assembly.GetTypes())
            .Where(type => typeof(IPlugin).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
            .Select(PluginDescriptor.FromPluginType)
            .ToList();

        var installedNames = File.Exists(_filePath)
            ? JsonSerializer.Deserialize<List<string>>(File.ReadAllText(_filePath)) ?? new List<string>()
            : new List<string>();
        foreach (var descriptor in PluginDescriptors)
            descriptor.Installed = installedNames.Contains(descriptor.SystemName, StringComparer.InvariantCultureIgnoreCase);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Save the system names of the installed plugins
    /// </summary>
    public virtual void Save()
    {
        lock (_locker)
        {
            var installedNames = PluginDescriptors.Where(descriptor => descriptor.Installed)
                .Select(descriptor => descriptor.SystemName)
                .ToList();
            File.WriteAllText(_filePath, JsonSerializer.Serialize(installedNames, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the descriptors of the known plugins
    /// </summary>
    public IList<PluginDescriptor> PluginDescriptors { get; }

    #endregion
}

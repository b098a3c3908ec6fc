// Stand-in for nopCommerce's Nop.Data.Mapping.NameCompatibilityManager: table and column names from every INameCompatibility in the loaded assemblies.
using System.Reflection;

namespace Nop.Data.Mapping;

/// <summary>
/// Helper class for maintaining backward compatibility of table naming
/// </summary>
public static partial class NameCompatibilityManager
{
    #region Fields

    private static readonly Dictionary<Type, string> _tableNames = new();
    private static readonly Dictionary<(Type, string), string> _columnName = new();
    private static readonly HashSet<Assembly> _scannedAssemblies = new();
    private static readonly object _locker = new();

    #endregion

    #region Utilities

    /// <summary>
    /// Reads the names of every INameCompatibility implementation in the assemblies loaded since the last call
    /// </summary>
    private static void LoadNames()
    {
        lock (_locker)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!_scannedAssemblies.Add(assembly) || assembly.IsDynamic)
                    continue;

                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException exception)
                {
                    types = exception.Types.Where(type => type != null).ToArray();
                }

                var compatibilities = types
                    .Where(type => typeof(INameCompatibility).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                    .Select(type => (INameCompatibility)Activator.CreateInstance(type));

                foreach (var compatibility in compatibilities)
                {
                    foreach (var (key, value) in compatibility.TableNames)
                        _tableNames[key] = value;

                    foreach (var (key, value) in compatibility.ColumnName)
                        _columnName[key] = value;
                }
            }
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets table name for mapping with the type
    /// </summary>
    /// <param name="type">Type</param>
    /// <returns>Table name; the type name when no compatibility names it</returns>
    public static string GetTableName(Type type)
    {
        LoadNames();

        lock (_locker)
            return _tableNames.TryGetValue(type, out var tableName) ? tableName : type.Name;
    }

    /// <summary>
    /// Gets column name for mapping with the entity's property and type
    /// </summary>
    /// <param name="type">Type of entity</param>
    /// <param name="propertyName">Property name</param>
    /// <returns>Column name; the property name when no compatibility renames it</returns>
    public static string GetColumnName(Type type, string propertyName)
    {
        LoadNames();

        lock (_locker)
            return _columnName.TryGetValue((type, propertyName), out var columnName) ? columnName : propertyName;
    }

    #endregion
}

// Stand-in for nopCommerce's entity-to-table mapping (linq2db mapping schema): which properties of an entity are columns.
using System.Collections.Concurrent;
using System.Reflection;
using Nop.Core;

namespace Nop.Data.Mapping;

/// <summary>
/// Represents the mapping of entity properties to table columns: public read/write properties of simple types; enum properties are no columns
/// </summary>
public static partial class NopMappingHelper
{
    #region Fields

    private static readonly ConcurrentDictionary<Type, IReadOnlyList<PropertyInfo>> _mappedProperties = new();

    private static readonly HashSet<Type> _columnTypes = new()
    {
        typeof(int), typeof(long), typeof(short), typeof(byte), typeof(string), typeof(bool), typeof(decimal),
        typeof(double), typeof(float), typeof(DateTime), typeof(DateTimeOffset), typeof(Guid), typeof(byte[])
    };

    #endregion

    #region Methods

    /// <summary>
    /// Gets whether a property type is stored as a column
    /// </summary>
    /// <param name="propertyType">Property type</param>
    /// <returns>True for simple types and their nullables; false for enums and other types</returns>
    public static bool IsColumnType(Type propertyType)
    {
        return _columnTypes.Contains(Nullable.GetUnderlyingType(propertyType) ?? propertyType);
    }

    /// <summary>
    /// Gets the properties of an entity that are stored as columns, without the identifier
    /// </summary>
    /// <param name="entityType">Entity type</param>
    /// <returns>Mapped properties</returns>
    public static IReadOnlyList<PropertyInfo> GetMappedProperties(Type entityType)
    {
        return _mappedProperties.GetOrAdd(entityType, type => type
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(property => property.Name != nameof(BaseEntity.Id)
                && property.GetIndexParameters().Length == 0
                && property.GetMethod?.IsPublic == true
                && property.SetMethod?.IsPublic == true
                && IsColumnType(property.PropertyType))
            .ToList());
    }

    #endregion
}

// Stand-in for nopCommerce's Nop.Data.Mapping.INameCompatibility: lets a plug-in name the tables and columns of its entities.
namespace Nop.Data.Mapping;

/// <summary>
/// Represents a backward compatibility of table naming
/// </summary>
public partial interface INameCompatibility
{
    /// <summary>
    /// Gets the table name translation dictionary
    /// </summary>
    Dictionary<Type, string> TableNames { get; }

    /// <summary>
    /// Gets the column name translation dictionary
    /// </summary>
    Dictionary<(Type, string), string> ColumnName { get; }
}

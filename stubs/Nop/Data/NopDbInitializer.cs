// Stand-in for nopCommerce's installation of its own tables: creates the SQLite tables of the stand-in's host entities.
using Microsoft.Data.Sqlite;
using Nop.Core;
using Nop.Data.Mapping;

namespace Nop.Data;

/// <summary>
/// Represents the creation of the host's tables
/// </summary>
public static partial class NopDbInitializer
{
    #region Utilities

    /// <summary>
    /// Quotes a table or column name
    /// </summary>
    /// <param name="name">Name</param>
    /// <returns>Quoted name</returns>
    private static string Quote(string name)
    {
        return $"\"{name.Replace("\"", "\"\"")}\"";
    }

    /// <summary>
    /// Gets the SQLite column type of a property type
    /// </summary>
    /// <param name="propertyType">Property type</param>
    /// <returns>Column type</returns>
    private static string GetColumnType(Type propertyType)
    {
        var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;

        if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte) || type == typeof(bool))
            return "INTEGER";

        if (type == typeof(double) || type == typeof(float))
            return "REAL";

        if (type == typeof(byte[]))
            return "BLOB";

        //decimals, dates and GUIDs are kept as text, so decimals keep every digit
        return "TEXT";
    }

    /// <summary>
    /// Executes a command
    /// </summary>
    /// <param name="connection">Open connection</param>
    /// <param name="commandText">Command text</param>
    private static void Execute(SqliteConnection connection, string commandText)
    {
        using var command = connection.CreateCommand();
        command.CommandText = commandText;
        command.ExecuteNonQuery();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the host entity types of the stand-in
    /// </summary>
    /// <returns>Entity types</returns>
    public static IList<Type> GetHostEntityTypes()
    {
        return typeof(BaseEntity).Assembly.GetTypes()
            .Where(type => type.IsClass && !type.IsAbstract && type.IsSubclassOf(typeof(BaseEntity)))
            .OrderBy(type => type.FullName)
            .ToList();
    }

    /// <summary>
    /// Creates the database file and the table of every host entity, and adds the columns an existing table lacks
    /// </summary>
    /// <param name="dataSettings">Data settings</param>
    public static void CreateHostTables(NopDataSettings dataSettings)
    {
        var dataSource = new SqliteConnectionStringBuilder(dataSettings.ConnectionString).DataSource;
        var directory = Path.GetDirectoryName(Path.GetFullPath(dataSource));
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);

        using var connection = new SqliteConnection(dataSettings.ConnectionString);
        connection.Open();

        Execute(connection, "PRAGMA journal_mode=WAL;");

        foreach (var type in GetHostEntityTypes())
        {
            var tableName = NameCompatibilityManager.GetTableName(type);
            var columns = NopMappingHelper.GetMappedProperties(type)
                .Select(property => (Name: NameCompatibilityManager.GetColumnName(type, property.Name), Type: GetColumnType(property.PropertyType)))
                .ToList();

            Execute(connection, $"CREATE TABLE IF NOT EXISTS {Quote(tableName)} (\"Id\" INTEGER PRIMARY KEY AUTOINCREMENT" +
                string.Concat(columns.Select(column => $", {Quote(column.Name)} {column.Type}")) + ");");

            var existingColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT name FROM pragma_table_info(@table);";
                command.Parameters.AddWithValue("@table", tableName);

                using var reader = command.ExecuteReader();
                while (reader.Read())
                    existingColumns.Add(reader.GetString(0));
            }

            foreach (var column in columns.Where(column => !existingColumns.Contains(column.Name)))
                Execute(connection, $"ALTER TABLE {Quote(tableName)} ADD COLUMN {Quote(column.Name)} {column.Type};");
        }
    }

    #endregion
}

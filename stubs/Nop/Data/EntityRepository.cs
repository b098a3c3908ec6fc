// Stand-in for nopCommerce's Nop.Data.EntityRepository<T>: stores an entity type in its SQLite table with parameterised SQL.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Nop.Core;
using Nop.Data.Mapping;

namespace Nop.Data;

/// <summary>
/// Represents the entity repository over a SQLite table
/// </summary>
/// <typeparam name="TEntity">Entity type</typeparam>
public partial class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity, new()
{
    #region Fields

    private readonly NopDataSettings _dataSettings;

    #endregion

    #region Ctor

    public EntityRepository(NopDataSettings dataSettings)
    {
        _dataSettings = dataSettings;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Quotes a table or column name
    /// </summary>
    /// <param name="name">Name</param>
    /// <returns>Quoted name</returns>
    protected static string Quote(string name)
    {
        return $"\"{name.Replace("\"", "\"\"")}\"";
    }

    /// <summary>
    /// Gets the quoted table name of the entity
    /// </summary>
    protected static string TableName => Quote(NameCompatibilityManager.GetTableName(typeof(TEntity)));

    /// <summary>
    /// Gets the mapped properties with their column names
    /// </summary>
    protected static IList<(PropertyInfo Property, string Column)> Columns => NopMappingHelper.GetMappedProperties(typeof(TEntity))
        .Select(property => (property, NameCompatibilityManager.GetColumnName(typeof(TEntity), property.Name)))
        .ToList();

    /// <summary>
    /// Opens a connection to the database
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the task result contains the open connection</returns>
    protected virtual async Task<SqliteConnection> OpenConnectionAsync()
    {
        var connection = new SqliteConnection(_dataSettings.ConnectionString);
        await connection.OpenAsync();

        return connection;
    }

    /// <summary>
    /// Converts a property value to the value bound to a parameter
    /// </summary>
    /// <param name="value">Property value</param>
    /// <returns>Parameter value</returns>
    protected static object ToParameterValue(object value)
    {
        return value switch
        {
            null => DBNull.Value,
            Guid guid => guid.ToString(),
            _ => value
        };
    }

    /// <summary>
    /// Reads a column value as the property's type
    /// </summary>
    /// <param name="reader">Data reader</param>
    /// <param name="ordinal">Column ordinal</param>
    /// <param name="property">Property</param>
    /// <returns>Value; null for NULL</returns>
    protected static object ReadValue(SqliteDataReader reader, int ordinal, PropertyInfo property)
    {
        if (reader.IsDBNull(ordinal))
            return null;

        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

        return type switch
        {
            _ when type == typeof(string) => reader.GetString(ordinal),
            _ when type == typeof(int) => reader.GetInt32(ordinal),
            _ when type == typeof(long) => reader.GetInt64(ordinal),
            _ when type == typeof(short) => reader.GetInt16(ordinal),
            _ when type == typeof(byte) => reader.GetByte(ordinal),
            _ when type == typeof(bool) => reader.GetBoolean(ordinal),
            _ when type == typeof(decimal) => reader.GetDecimal(ordinal),
            _ when type == typeof(double) => reader.GetDouble(ordinal),
            _ when type == typeof(float) => reader.GetFloat(ordinal),
            _ when type == typeof(DateTime) => DateTime.SpecifyKind(reader.GetDateTime(ordinal),
                property.Name.EndsWith("Utc", StringComparison.OrdinalIgnoreCase) ? DateTimeKind.Utc : DateTimeKind.Unspecified),
            _ when type == typeof(DateTimeOffset) => reader.GetDateTimeOffset(ordinal),
            _ when type == typeof(Guid) => reader.GetGuid(ordinal),
            _ when type == typeof(byte[]) => reader.GetFieldValue<byte[]>(ordinal),
            _ => reader.GetValue(ordinal)
        };
    }

    /// <summary>
    /// Reads the entities of a query
    /// </summary>
    /// <param name="commandText">SELECT command</param>
    /// <param name="parameters">Parameter values by name</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the entities</returns>
    protected virtual async Task<List<TEntity>> QueryAsync(string commandText, IDictionary<string, object> parameters = null)
    {
        await using var connection = await OpenConnectionAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = commandText;

        foreach (var (name, value) in parameters ?? new Dictionary<string, object>())
            command.Parameters.AddWithValue(name, ToParameterValue(value));

        await using var reader = await command.ExecuteReaderAsync();

        var properties = Columns.ToDictionary(column => column.Column, column => column.Property, StringComparer.OrdinalIgnoreCase);
        var ordinals = Enumerable.Range(0, reader.FieldCount)
            .Select(ordinal => (Ordinal: ordinal, Name: reader.GetName(ordinal)))
            .ToList();

        var entities = new List<TEntity>();
        while (await reader.ReadAsync())
        {
            var entity = new TEntity();

            foreach (var (ordinal, name) in ordinals)
            {
                if (name.Equals(nameof(BaseEntity.Id), StringComparison.OrdinalIgnoreCase))
                    entity.Id = reader.GetInt32(ordinal);
                else if (properties.TryGetValue(name, out var property))
                {
                    var value = ReadValue(reader, ordinal, property);
                    if (value != null || !property.PropertyType.IsValueType || Nullable.GetUnderlyingType(property.PropertyType) != null)
                        property.SetValue(entity, value);
                }
            }

            entities.Add(entity);
        }

        return entities;
    }

    /// <summary>
    /// Inserts an entity over an open connection and sets its identifier
    /// </summary>
    /// <param name="connection">Open connection</param>
    /// <param name="transaction">Transaction</param>
    /// <param name="entity">Entity</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task InsertAsync(SqliteConnection connection, SqliteTransaction transaction, TEntity entity)
    {
        var columns = Columns;

        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = columns.Any()
            ? $"INSERT INTO {TableName} ({string.Join(", ", columns.Select(column => Quote(column.Column)))}) " +
              $"VALUES ({string.Join(", ", columns.Select((_, index) => $"@p{index}"))}); SELECT last_insert_rowid();"
            : $"INSERT INTO {TableName} DEFAULT VALUES; SELECT last_insert_rowid();";

        for (var index = 0; index < columns.Count; index++)
            command.Parameters.AddWithValue($"@p{index}", ToParameterValue(columns[index].Property.GetValue(entity)));

        entity.Id = Convert.ToInt32(await command.ExecuteScalarAsync());
    }

    #endregion

    #region Methods

    /// <summary>
    /// Get the entity entry
    /// </summary>
    /// <param name="id">Entity entry identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the entity entry, or null</returns>
    public virtual async Task<TEntity> GetByIdAsync(int? id)
    {
        if (!id.HasValue || id == 0)
            return null;

        var entities = await QueryAsync($"SELECT * FROM {TableName} WHERE \"Id\" = @id",
            new Dictionary<string, object> { ["@id"] = id.Value });

        return entities.FirstOrDefault();
    }

    /// <summary>
    /// Get entity entries by identifiers
    /// </summary>
    /// <param name="ids">Entity entry identifiers</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the entity entries, in the order of the identifiers</returns>
    public virtual async Task<IList<TEntity>> GetByIdsAsync(IList<int> ids)
    {
        if (ids == null || !ids.Any())
            return new List<TEntity>();

        var distinctIds = ids.Distinct().ToList();
        var parameters = distinctIds.Select((id, index) => (Name: $"@id{index}", Id: id))
            .ToDictionary(parameter => parameter.Name, parameter => (object)parameter.Id);

        var entities = (await QueryAsync($"SELECT * FROM {TableName} WHERE \"Id\" IN ({string.Join(", ", parameters.Keys)})", parameters))
            .ToDictionary(entity => entity.Id);

        return ids.Where(entities.ContainsKey).Select(id => entities[id]).ToList();
    }

    /// <summary>
    /// Get all entity entries
    /// </summary>
    /// <param name="func">Function to select entries</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the entity entries</returns>
    public virtual async Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null)
    {
        var query = (await QueryAsync($"SELECT * FROM {TableName} ORDER BY \"Id\"")).AsQueryable();

        return (func != null ? func(query) : query).ToList();
    }

    /// <summary>
    /// Get paged list of all entity entries
    /// </summary>
    /// <param name="func">Function to select entries</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <param name="getOnlyTotalCount">Whether to get only the total number of entries without actually loading data</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the paged list of entity entries</returns>
    public virtual async Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null,
        int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false)
    {
        var query = (await QueryAsync($"SELECT * FROM {TableName} ORDER BY \"Id\"")).AsQueryable();

        return await (func != null ? func(query) : query).ToPagedListAsync(pageIndex, pageSize, getOnlyTotalCount);
    }

    /// <summary>
    /// Insert the entity entry
    /// </summary>
    /// <param name="entity">Entity entry; its Id is set</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task InsertAsync(TEntity entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        await using var connection = await OpenConnectionAsync();
        await InsertAsync(connection, null, entity);
    }

    /// <summary>
    /// Insert entity entries
    /// </summary>
    /// <param name="entities">Entity entries; their Ids are set</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task InsertAsync(IList<TEntity> entities)
    {
        ArgumentNullException.ThrowIfNull(entities);

        await using var connection = await OpenConnectionAsync();
        await using var transaction = connection.BeginTransaction();

        foreach (var entity in entities)
            await InsertAsync(connection, transaction, entity);

        await transaction.CommitAsync();
    }

    /// <summary>
    /// Update the entity entry
    /// </summary>
    /// <param name="entity">Entity entry</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task UpdateAsync(TEntity entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        var columns = Columns;
        if (!columns.Any())
            return;

        await using var connection = await OpenConnectionAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = $"UPDATE {TableName} SET {string.Join(", ", columns.Select((column, index) => $"{Quote(column.Column)} = @p{index}"))} WHERE \"Id\" = @id";

        for (var index = 0; index < columns.Count; index++)
            command.Parameters.AddWithValue($"@p{index}", ToParameterValue(columns[index].Property.GetValue(entity)));
        command.Parameters.AddWithValue("@id", entity.Id);

        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Delete the entity entry
    /// </summary>
    /// <param name="entity">Entity entry</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task DeleteAsync(TEntity entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        await using var connection = await OpenConnectionAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = $"DELETE FROM {TableName} WHERE \"Id\" = @id";
        command.Parameters.AddWithValue("@id", entity.Id);

        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Delete entity entries by the passed predicate
    /// </summary>
    /// <param name="predicate">A function to test each element for a condition</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the number of deleted records</returns>
    public virtual async Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate)
    {
        ArgumentNullException.ThrowIfNull(predicate);

        var ids = Table.Where(predicate).Select(entity => entity.Id).ToList();
        if (!ids.Any())
            return 0;

        await using var connection = await OpenConnectionAsync();
        await using var transaction = connection.BeginTransaction();

        var count = 0;
        foreach (var id in ids)
        {
            await using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = $"DELETE FROM {TableName} WHERE \"Id\" = @id";
            command.Parameters.AddWithValue("@id", id);

            count += await command.ExecuteNonQueryAsync();
        }

        await transaction.CommitAsync();

        return count;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets a table: all rows, queried in memory
    /// </summary>
    public virtual IQueryable<TEntity> Table => QueryAsync($"SELECT * FROM {TableName} ORDER BY \"Id\"").GetAwaiter().GetResult().AsQueryable();

    #endregion
}

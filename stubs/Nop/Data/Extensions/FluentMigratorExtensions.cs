// Stand-in for nopCommerce's Nop.Data.Extensions.FluentMigratorExtensions: Create.TableFor<T>() builds an entity's table from its properties and builder.
using System.Data;
using System.Reflection;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Model;
using Nop.Core;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;

namespace Nop.Data.Extensions;

/// <summary>
/// FluentMigrator extensions
/// </summary>
public static class FluentMigratorExtensions
{
    #region Utilities

    /// <summary>
    /// Defines the column of a property by the property's own type
    /// </summary>
    /// <param name="columnName">Column name</param>
    /// <param name="propertyType">Property type</param>
    /// <param name="create">Create table expression builder</param>
    private static void DefineByOwnType(string columnName, Type propertyType, CreateTableExpressionBuilder create)
    {
        var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
        var column = create.WithColumn(columnName);

        ICreateTableColumnOptionOrWithColumnSyntax typed = type switch
        {
            _ when type == typeof(int) => column.AsInt32(),
            _ when type == typeof(long) => column.AsInt64(),
            _ when type == typeof(short) => column.AsInt16(),
            _ when type == typeof(byte) => column.AsByte(),
            _ when type == typeof(bool) => column.AsBoolean(),
            _ when type == typeof(decimal) => column.AsDecimal(18, 4),
            _ when type == typeof(double) => column.AsDouble(),
            _ when type == typeof(float) => column.AsFloat(),
            _ when type == typeof(DateTime) => column.AsDateTime2(),
            _ when type == typeof(DateTimeOffset) => column.AsDateTimeOffset(),
            _ when type == typeof(Guid) => column.AsGuid(),
            _ when type == typeof(byte[]) => column.AsBinary(int.MaxValue),
            _ => column.AsString(int.MaxValue)
        };

        if (!propertyType.IsValueType || Nullable.GetUnderlyingType(propertyType) != null)
            typed.Nullable();
        else
            typed.NotNullable();
    }

    /// <summary>
    /// Finds the builder class of an entity (a NopEntityBuilder of the entity) in the loaded assemblies
    /// </summary>
    /// <param name="entityType">Entity type</param>
    /// <returns>Builder type; null when the entity has none</returns>
    private static Type FindEntityBuilderType(Type entityType)
    {
        var assemblies = new[] { entityType.Assembly }
            .Concat(AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic))
            .Distinct();

        foreach (var assembly in assemblies)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                types = exception.Types.Where(type => type != null).ToArray();
            }

            var builderType = types.FirstOrDefault(type => type.IsClass && !type.IsAbstract
                && typeof(IEntityBuilder).IsAssignableFrom(type)
                && typeof(NopEntityBuilder<>).MakeGenericType(entityType).IsAssignableFrom(type));

            if (builderType != null)
                return builderType;
        }

        return null;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Retrieves expressions into ICreateExpressionRoot: the entity builder's columns, the Id identity key, then a column for every other mapped property
    /// </summary>
    /// <param name="builder">The root expression for a CREATE operation</param>
    /// <param name="type">Entity type</param>
    public static void RetrieveTableExpressions(this CreateTableExpressionBuilder builder, Type type)
    {
        var builderType = FindEntityBuilderType(type);
        if (builderType != null)
            (Activator.CreateInstance(builderType) as IEntityBuilder)?.MapEntity(builder);

        var expression = builder.Expression;
        if (!expression.Columns.Any(column => column.IsPrimaryKey))
        {
            var primaryKey = new ColumnDefinition
            {
                Name = nameof(BaseEntity.Id),
                Type = DbType.Int32,
                IsIdentity = true,
                TableName = NameCompatibilityManager.GetTableName(type),
                ModificationType = ColumnModificationType.Create,
                IsPrimaryKey = true
            };

            expression.Columns.Insert(0, primaryKey);
            builder.CurrentColumn = primaryKey;
        }

        var propertiesToAutoMap = NopMappingHelper.GetMappedProperties(type)
            .Where(property => !expression.Columns.Any(column =>
                column.Name.Equals(NameCompatibilityManager.GetColumnName(type, property.Name), StringComparison.OrdinalIgnoreCase)));

        foreach (var property in propertiesToAutoMap)
            DefineByOwnType(NameCompatibilityManager.GetColumnName(type, property.Name), property.PropertyType, builder);
    }

    /// <summary>
    /// Specifies the table of an entity to create: its builder's columns, the Id identity key and the mapped properties
    /// </summary>
    /// <typeparam name="TEntity">Entity type</typeparam>
    /// <param name="expressionRoot">The root expression for a CREATE operation</param>
    public static void TableFor<TEntity>(this ICreateExpressionRoot expressionRoot) where TEntity : BaseEntity
    {
        var type = typeof(TEntity);
        var builder = expressionRoot.Table(NameCompatibilityManager.GetTableName(type)) as CreateTableExpressionBuilder;

        builder.RetrieveTableExpressions(type);
    }

    #endregion
}

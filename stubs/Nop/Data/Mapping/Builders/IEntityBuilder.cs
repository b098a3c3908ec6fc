// Stand-in for nopCommerce's Nop.Data.Mapping.Builders.IEntityBuilder: sets column sizes and nullability of an entity's table.
using FluentMigrator.Builders.Create.Table;

namespace Nop.Data.Mapping.Builders;

/// <summary>
/// Represents database entity builder
/// </summary>
public partial interface IEntityBuilder
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    void MapEntity(CreateTableExpressionBuilder table);
}

// Stand-in for nopCommerce's Nop.Data.Mapping.Builders.NopEntityBuilder<T>: the base class of a plug-in's entity builders.
using FluentMigrator.Builders.Create.Table;
using Nop.Core;

namespace Nop.Data.Mapping.Builders;

/// <summary>
/// Represents base entity builder
/// </summary>
/// <typeparam name="TEntity">Entity type</typeparam>
public abstract partial class NopEntityBuilder<TEntity> : IEntityBuilder where TEntity : BaseEntity
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public abstract void MapEntity(CreateTableExpressionBuilder table);
}

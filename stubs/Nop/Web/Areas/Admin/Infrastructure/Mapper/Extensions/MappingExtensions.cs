// Stand-in for nopCommerce's Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions (the namespace the plug-in imports).
using Nop.Core;
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;

/// <summary>
/// Represents the extensions to map entity to model and vise versa
/// </summary>
public static partial class MappingExtensions
{
    /// <summary>
    /// Execute a mapping from the entity to a new model: the identifier
    /// </summary>
    /// <typeparam name="TModel">Model type</typeparam>
    /// <param name="entity">Entity to map from</param>
    /// <returns>Mapped model</returns>
    public static TModel ToModel<TModel>(this BaseEntity entity) where TModel : BaseNopEntityModel, new()
    {
        ArgumentNullException.ThrowIfNull(entity);

        return new TModel { Id = entity.Id };
    }
}

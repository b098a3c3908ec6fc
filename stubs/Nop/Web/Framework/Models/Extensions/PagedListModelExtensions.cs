// Stand-in for nopCommerce's Nop.Web.Framework.Models.Extensions.PagedListModelExtensions: fills a grid page model.
using Nop.Core;

namespace Nop.Web.Framework.Models.Extensions;

/// <summary>
/// Represents model extensions
/// </summary>
public static partial class PagedListModelExtensions
{
    /// <summary>
    /// Prepare the passed list model to display in a grid
    /// </summary>
    /// <typeparam name="TListModel">List model type</typeparam>
    /// <typeparam name="TModel">Model type</typeparam>
    /// <typeparam name="TObject">Object type</typeparam>
    /// <param name="listModel">List model</param>
    /// <param name="searchModel">Search model</param>
    /// <param name="objectList">Paged list of objects</param>
    /// <param name="dataFillFunction">Function to populate model data</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the list model</returns>
    public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel,
        BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
        where TListModel : BasePagedListModel<TModel>
        where TModel : BaseNopModel
    {
        ArgumentNullException.ThrowIfNull(listModel);

        listModel.Data = await dataFillFunction().ToListAsync();
        listModel.RecordsTotal = objectList?.TotalCount ?? 0;

        return listModel;
    }
}

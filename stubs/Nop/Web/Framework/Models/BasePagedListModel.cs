// Stand-in for nopCommerce's Nop.Web.Framework.Models.BasePagedListModel<T>: one page of grid rows as a DataTables grid reads it.
namespace Nop.Web.Framework.Models;

/// <summary>
/// Represents the base paged list model (implementation for DataTables grids)
/// </summary>
/// <typeparam name="T">Model type</typeparam>
public abstract partial record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
{
    /// <summary>
    /// Gets or sets data records
    /// </summary>
    public IEnumerable<T> Data { get; set; }

    /// <summary>
    /// Gets or sets a number of total data records
    /// </summary>
    public int RecordsTotal { get; set; }
}

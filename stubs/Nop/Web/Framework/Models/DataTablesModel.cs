// Stand-in for nopCommerce's Nop.Web.Framework.Models.DataTablesModel: the description of a DataTables grid.
namespace Nop.Web.Framework.Models;

/// <summary>
/// Represents base DataTables model
/// </summary>
public partial record DataTablesModel : BaseNopModel
{
    /// <summary>
    /// Gets or sets table name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets URL for data read (ajax)
    /// </summary>
    public string UrlRead { get; set; }

    /// <summary>
    /// Gets or sets search model of the grid
    /// </summary>
    public BaseSearchModel SearchModel { get; set; }
}

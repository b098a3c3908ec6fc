// Stand-in for nopCommerce's Nop.Web.Framework.Models.DataTablesModel: the description of a DataTables grid.
namespace Nop.Web.Framework.Models;

/// <summary>
/// Represents base DataTables model
/// </summary>
public partial record DataTablesModel : BaseNopModel
{
}

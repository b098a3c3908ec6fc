// Stand-in for nopCommerce's Nop.Web.Areas.Admin.Models.Catalog.ProductModel (the namespace the plug-in imports).
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Catalog;

/// <summary>
/// Represents a product model
/// </summary>
public partial record ProductModel : BaseNopEntityModel
{
}

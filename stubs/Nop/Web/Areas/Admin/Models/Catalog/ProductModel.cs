// Stand-in for nopCommerce's Nop.Web.Areas.Admin.Models.Catalog.ProductModel (the namespace the plug-in imports).
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Catalog;

/// <summary>
/// Represents a product model
/// </summary>
public partial record ProductModel : BaseNopEntityModel
{
    /// <summary>
    /// Gets or sets the name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the SKU
    /// </summary>
    public string Sku { get; set; }
}

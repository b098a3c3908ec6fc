// Stand-in for nopCommerce's Nop.Web.Areas.Admin.Models.Stores.StoreModel (the namespace the plug-in imports).
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Stores;

/// <summary>
/// Represents a store model
/// </summary>
public partial record StoreModel : BaseNopEntityModel
{
}

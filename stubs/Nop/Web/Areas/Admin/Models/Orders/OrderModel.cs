// Stand-in for nopCommerce's Nop.Web.Areas.Admin.Models.Orders.OrderModel: the order the admin order page hands to its widget zones.
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Orders;

/// <summary>
/// Represents an order model
/// </summary>
public partial record OrderModel : BaseNopEntityModel
{
    /// <summary>
    /// Gets or sets the custom order number
    /// </summary>
    public string CustomOrderNumber { get; set; }
}

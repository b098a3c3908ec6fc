// Stand-in for nopCommerce's Nop.Web.Framework.Infrastructure.AdminWidgetZones: the admin widget zones the plug-in renders into.
namespace Nop.Web.Framework.Infrastructure;

/// <summary>
/// Represents default values related to widget zones in the admin area
/// </summary>
public static partial class AdminWidgetZones
{
    /// <summary>
    /// Gets a name of widget zone with the buttons of the order list
    /// </summary>
    public static string OrderListButtons => "admin_order_list_buttons";

    /// <summary>
    /// Gets a name of widget zone with the buttons of the order details page
    /// </summary>
    public static string OrderDetailsButtons => "admin_order_details_buttons";

    /// <summary>
    /// Gets a name of widget zone with a block on the order details page
    /// </summary>
    public static string OrderDetailsBlock => "admin_order_details_block";
}

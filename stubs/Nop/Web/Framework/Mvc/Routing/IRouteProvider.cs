// Stand-in for nopCommerce's Nop.Web.Framework.Mvc.Routing.IRouteProvider (the namespace the plug-in imports).
namespace Nop.Web.Framework.Mvc.Routing;

/// <summary>
/// Route provider
/// </summary>
public partial interface IRouteProvider
{
}

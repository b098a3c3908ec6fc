// Stand-in for nopCommerce's Nop.Web.Framework.Mvc.Routing.IRouteProvider (the namespace the plug-in imports).
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.Mvc.Routing;

/// <summary>
/// Route provider
/// </summary>
public partial interface IRouteProvider
{
    /// <summary>
    /// Register routes
    /// </summary>
    /// <param name="endpointRouteBuilder">Route builder</param>
    void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);

    /// <summary>
    /// Gets a priority of route provider
    /// </summary>
    int Priority { get; }
}

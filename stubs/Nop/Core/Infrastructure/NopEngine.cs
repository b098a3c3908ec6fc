// Stand-in for nopCommerce's Nop.Core.Infrastructure.NopEngine: resolves from the current request's services, else from a scope of the root provider.
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Core.Infrastructure;

/// <summary>
/// Represents Nop engine
/// </summary>
public partial class NopEngine : IEngine
{
    #region Fields

    private readonly IServiceProvider _serviceProvider;

    #endregion

    #region Ctor

    public NopEngine(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Get the service provider to resolve from
    /// </summary>
    /// <returns>The current request's services; otherwise those of a new scope of the root provider</returns>
    protected virtual IServiceProvider GetServiceProvider()
    {
        var httpContext = _serviceProvider.GetService<IHttpContextAccessor>()?.HttpContext;
        if (httpContext?.RequestServices != null)
            return httpContext.RequestServices;

        return _serviceProvider.CreateScope().ServiceProvider;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Resolve dependency
    /// </summary>
    /// <typeparam name="T">Type of resolved service</typeparam>
    /// <returns>Resolved service</returns>
    public virtual T Resolve<T>()
    {
        return (T)Resolve(typeof(T));
    }

    /// <summary>
    /// Resolve dependency
    /// </summary>
    /// <param name="type">Type of resolved service</param>
    /// <returns>Resolved service</returns>
    public virtual object Resolve(Type type)
    {
        return GetServiceProvider().GetService(type);
    }

    #endregion
}

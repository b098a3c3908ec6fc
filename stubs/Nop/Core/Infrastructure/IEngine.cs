// Stand-in for nopCommerce's Nop.Core.Infrastructure.IEngine: resolves services for code that has no constructor injection.
namespace Nop.Core.Infrastructure;

/// <summary>
/// Classes implementing this interface can serve as a portal for the various services composing the Nop engine
/// </summary>
public partial interface IEngine
{
    /// <summary>
    /// Resolve dependency
    /// </summary>
    /// <typeparam name="T">Type of resolved service</typeparam>
    /// <returns>Resolved service</returns>
    T Resolve<T>();
}

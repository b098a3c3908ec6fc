// Stand-in for nopCommerce's Nop.Core.IWebHelper: only the web helpers callers use.
namespace Nop.Core;

/// <summary>
/// Represents a web helper
/// </summary>
public partial interface IWebHelper
{
    /// <summary>
    /// Gets store location
    /// </summary>
    /// <param name="useSsl">Whether to get SSL secured URL; null to use the current request's scheme</param>
    /// <returns>Store location, ending in "/"</returns>
    string GetStoreLocation(bool? useSsl = null);
}

// Stand-in for nopCommerce's Nop.Core.WebHelper: the store location is taken from the current request.
using Microsoft.AspNetCore.Http;

namespace Nop.Core;

/// <summary>
/// Represents a web helper
/// </summary>
public partial class WebHelper : IWebHelper
{
    #region Fields

    private readonly IHttpContextAccessor _httpContextAccessor;

    #endregion

    #region Ctor

    public WebHelper(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets store location
    /// </summary>
    /// <param name="useSsl">Whether to get SSL secured URL; null to use the current request's scheme</param>
    /// <returns>Store location, ending in "/"; only "/" when there is no request</returns>
    public virtual string GetStoreLocation(bool? useSsl = null)
    {
        var request = _httpContextAccessor?.HttpContext?.Request;
        if (request == null || !request.Host.HasValue)
            return "/";

        var scheme = useSsl.HasValue ? (useSsl.Value ? Uri.UriSchemeHttps : Uri.UriSchemeHttp) : request.Scheme;
        var storeLocation = $"{scheme}://{request.Host}{request.PathBase}";

        return $"{storeLocation.TrimEnd('/')}/";
    }

    #endregion
}

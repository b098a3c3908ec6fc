// Stand-in for nopCommerce's Nop.Core.Http.Extensions.HttpRequestExtensions (the namespace the plug-in imports).
using Microsoft.AspNetCore.Http;

namespace Nop.Core.Http.Extensions;

/// <summary>
/// HttpRequest extensions
/// </summary>
public static class HttpRequestExtensions
{
    /// <summary>
    /// Check if the request is the POST request
    /// </summary>
    /// <param name="request">Request to check</param>
    /// <returns>True if the request is POST request, false in all other cases</returns>
    public static bool IsPostRequest(this HttpRequest request)
    {
        return request.Method.Equals(HttpMethods.Post, StringComparison.InvariantCultureIgnoreCase);
    }
}

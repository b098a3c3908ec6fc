// Stand-in for nopCommerce's Nop.Web.Framework.Infrastructure.Extensions: form helpers the framework's attributes use.
using Microsoft.AspNetCore.Http;

namespace Nop.Web.Framework.Infrastructure.Extensions;

/// <summary>
/// Represents extensions of the posted form
/// </summary>
public static partial class FormCollectionExtensions
{
    /// <summary>
    /// Check whether the form has a key
    /// </summary>
    /// <param name="form">Posted form</param>
    /// <param name="name">Key name</param>
    /// <param name="byPrefix">Whether a key that starts with the name counts as well</param>
    /// <returns>True when the form has the key</returns>
    public static bool HasKey(this IFormCollection form, string name, bool byPrefix)
    {
        return form.Keys.Any(key => key.Equals(name, StringComparison.InvariantCultureIgnoreCase)
            || byPrefix && key.StartsWith(name, StringComparison.InvariantCultureIgnoreCase));
    }
}

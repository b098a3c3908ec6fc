// Stand-in for nopCommerce's Nop.Core.Http.NopHttpDefaults: HTTP-related defaults (the namespace the plug-in imports).
namespace Nop.Core.Http;

/// <summary>
/// Represents default values related to HTTP features
/// </summary>
public static partial class NopHttpDefaults
{
}

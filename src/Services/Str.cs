namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Represents the access to hidden texts of the service. The texts are not part of this source;
/// the text passed in is returned as it is
/// </summary>
public static class Str
{
    /// <summary>
    /// Gets a hidden text
    /// </summary>
    /// <param name="s">Text</param>
    /// <param name="n">Identifier of the hidden text</param>
    /// <returns>The text passed in</returns>
    public static string a(string s, int n) => s;
}

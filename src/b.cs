/// <summary>
/// Represents the access to hidden texts of the invoice builder. The texts are not part of this source;
/// the text passed in is returned as it is
/// </summary>
public static class b
{
    /// <summary>
    /// Gets a hidden text
    /// </summary>
    /// <param name="s">Text</param>
    /// <param name="n">Identifier of the hidden text</param>
    /// <returns>The text passed in</returns>
    public static string a(string s, int n) => s;
}

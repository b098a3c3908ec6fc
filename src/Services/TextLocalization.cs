using System.Text;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Represents the localization of English texts that the code writes as literals
/// </summary>
public static class TextLocalization
{
    #region Constants

    /// <summary>
    /// Specifies the prefix of the resource keys of English texts
    /// </summary>
    private const string TextResourcePrefix = "Plugins.MelveVo.Misc.LexwareOffice.Text.";

    /// <summary>
    /// Specifies the maximum length of the part of a resource key derived from the text
    /// </summary>
    private const int MaxTextKeyLength = 150;

    #endregion

    #region Methods

    /// <summary>
    /// Gets the resource key of an English text: the prefix followed by the words of the text in Pascal case
    /// </summary>
    /// <param name="text">English text</param>
    /// <returns>The resource key</returns>
    public static string TextResourceKey(string text)
    {
        var key = new StringBuilder();
        var startOfWord = true;

        foreach (var character in text ?? string.Empty)
        {
            if (!char.IsAsciiLetterOrDigit(character))
            {
                startOfWord = true;
                continue;
            }

            key.Append(startOfWord ? char.ToUpperInvariant(character) : character);
            startOfWord = false;
        }

        var textKey = key.ToString();
        if (textKey.Length > MaxTextKeyLength)
            textKey = textKey[..MaxTextKeyLength];

        return TextResourcePrefix + textKey;
    }

    /// <summary>
    /// Gets the localized text of an English text
    /// </summary>
    /// <param name="text">English text</param>
    /// <returns>The localized text; the English text when there is no resource</returns>
    public static async Task<string> LocalizeAsync(string text)
    {
        var key = TextResourceKey(text);
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        var localized = await localizationService.GetResourceAsync(key);

        return string.IsNullOrEmpty(localized) || string.Equals(localized, key, StringComparison.InvariantCultureIgnoreCase)
            ? text
            : localized;
    }

    #endregion
}

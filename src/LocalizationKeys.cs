namespace MelveVo.Plugin.Misc.LexwareOffice;

/// <summary>
/// Represents the locale resource keys of the configuration page lists
/// </summary>
public static class LocalizationKeys
{
    /// <summary>
    /// Gets the key of the "select" entry of a list
    /// </summary>
    public const string Select = "Plugins.MelveVo.Misc.LexwareOffice.Select";

    /// <summary>
    /// Represents the keys of the lists loaded from Lexware Office
    /// </summary>
    public static class Lists
    {
        /// <summary>
        /// Gets the key of the entry that leaves the print layout to Lexware Office
        /// </summary>
        public const string NoPrintLayouts = "Plugins.MelveVo.Misc.LexwareOffice.Lists.NoPrintLayouts";

        /// <summary>
        /// Gets the key of the entry shown when no posting categories are available
        /// </summary>
        public const string NoPostingCategories = "Plugins.MelveVo.Misc.LexwareOffice.Lists.NoPostingCategories";
    }
}

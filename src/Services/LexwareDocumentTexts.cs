/*
 * Maps text keys to German and English pairs and chooses one pair member from the order's language
 * code. A language starting with "de", or no language at all, counts as German, and any other code
 * gets English. Format fills the placeholders using the culture of the same language, and
 * FormatDate and FormatRate build date and percentage strings. The constants are the keys that
 * callers pass, and each has an entry in _texts.
 */
namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Texte für die Lexware-Belege in der Kundensprache der Bestellung.
/// </summary>
public static class LexwareDocumentTexts
{
    // Positions-Beschreibungen
    public const string Shipping = "Shipping";
    public const string PaymentFee = "PaymentFee";
    public const string CheckoutAttributes = "CheckoutAttributes";
    public const string Discount = "Discount";
    public const string OrderDiscount = "OrderDiscount";
    public const string GiftCard = "GiftCard";
    public const string RewardPoints = "RewardPoints";
    public const string Rounding = "Rounding";
    public const string Adjustment = "Adjustment";
    public const string FlatRate = "FlatRate";
    public const string ArticleNumber = "ArticleNumber";
    // Titel/Einleitung/Hinweis
    public const string Order = "Order";
    public const string OrderOf = "OrderOf";
    public const string CreditNoteTitle = "CreditNoteTitle";
    public const string CreditNoteIntroduction = "CreditNoteIntroduction";
    public const string CancellationIntroduction = "CancellationIntroduction";
    public const string Refund = "Refund";
    public const string InvoiceNote = "InvoiceNote";

    public static string Get(string? language, string key)
    {
        // An unknown key is returned unchanged instead of throwing. For example, Get("en", "Foo")
        // yields "Foo", so a missing text shows up as its key on the document.
        if (!_texts.TryGetValue(key, out var texts))
            return key;

        return IsGerman(language) ? texts.De : texts.En;
    }

    public static string Format(string? language, string key, params object[] args)
    {
        // Numeric arguments follow the chosen culture, so Format("de", Order, 1234.5m) gives
        // "Auftragsbestätigung 1234,5". Passing fewer arguments than the template has placeholders
        // makes string.Format throw.
        return string.Format(GetCulture(language), Get(language, key), args);
    }

    public static string FormatDate(string? language, DateTime date)
    {
        // The pattern fixes the whole layout, and the invariant culture keeps the output
        // independent of the server's settings.
        return date.ToString(IsGerman(language) ? "dd.MM.yyyy" : "yyyy-MM-dd",
            System.Globalization.CultureInfo.InvariantCulture);
    }

    public static string FormatRate(string? language, decimal rate)
    {
        // "0.##" keeps at most two decimals and drops trailing zeros. For example, 19m gives "19
        // %", and 7.5m gives "7,5 %" for German or "7.5 %" for English.
        return rate.ToString("0.##", GetCulture(language)) + " %";
    }

    public static bool IsGerman(string? language)
    {
        // Fehlt die Sprache am Order, bleibt es deutsch – gilt diesem Shop als Voreinstellung
        return string.IsNullOrWhiteSpace(language)
            || language.StartsWith("de", StringComparison.InvariantCultureIgnoreCase);
    }

    public static System.Globalization.CultureInfo GetCulture(string? language)
    {
        // If the culture cannot be created on this system, the invariant culture is used so that
        // formatting still succeeds.
        try
        {
            return System.Globalization.CultureInfo.GetCultureInfo(IsGerman(language) ? "de-DE" : "en-GB");
        }
        catch
        {
            return System.Globalization.CultureInfo.InvariantCulture;
        }
    }

    /// <summary>
    /// The case-insensitive comparer makes "shipping" find "Shipping". Discount and OrderDiscount
    /// deliberately map to the same wording.
    /// </summary>
    private static readonly Dictionary<string, (string De, string En)> _texts =
        new(StringComparer.InvariantCultureIgnoreCase)
        {
            ["Shipping"] = ("Versandkosten", "Shipping"),
            ["PaymentFee"] = ("Zahlungsgebühr", "Payment fee"),
            ["CheckoutAttributes"] = ("Zusatzleistungen", "Additional services"),
            ["Discount"] = ("Rabatt", "Discount"),
            ["OrderDiscount"] = ("Rabatt", "Discount"),
            ["GiftCard"] = ("Geschenkgutscheine", "Gift cards"),
            ["RewardPoints"] = ("Bonuspunkte", "Reward points"),
            ["Rounding"] = ("Rundungsdifferenz", "Rounding"),
            ["Adjustment"] = ("Anpassung", "Adjustment"),
            ["FlatRate"] = ("Pauschal", "Flat rate"),
            ["ArticleNumber"] = ("Art.-Nr.", "Art. no."),
            ["Order"] = ("Auftragsbestätigung {0}", "Order {0}"),
            ["OrderOf"] = ("Rechnung zur Bestellung {0} vom {1}", "Invoice for order {0} dated {1}"),
            ["CreditNoteTitle"] = ("Gutschrift", "Credit note"),
            ["CreditNoteIntroduction"] = ("Gutschrift zur Bestellung {0}", "Credit note for order {0}"),
            ["CancellationIntroduction"] = ("Rückabwicklung der stornierten Bestellung {0}",
                "Cancellation of order {0}"),
            ["Refund"] = ("Rückerstattung", "Refund"),
            ["InvoiceNote"] = ("Vielen Dank für Ihre Bestellung.",
                "Thank you for your order."),
        };
}

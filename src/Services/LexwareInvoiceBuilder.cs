/*
 * Derives the values a Lexware Office invoice needs from nopCommerce order data: plain text from
 * HTML, the tax address and its country classification, document and shipping dates, filled-in
 * text templates and per-line tax rates. Instance methods load addresses, countries, currencies,
 * payment plugins and shipments through the injected services. Static helpers work only on their
 * arguments. GetCountryCodeAsync returns trimmed upper-case ISO codes, which is the form
 * ClassifyCountry and EuCountryCodes compare against.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core.Domain.Directory;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Builds Lexware Office invoices from nopCommerce order data.
/// </summary>
public partial class LexwareInvoiceBuilder
{
    private readonly CurrencySettings _currencySettings;
    private readonly Nop.Services.Common.IAddressService _addressService;
    private readonly Nop.Services.Directory.ICountryService _countryService;
    private readonly Nop.Services.Directory.ICurrencyService _currencyService;
    private readonly Nop.Services.Customers.ICustomerService _customerService;
    private readonly Nop.Services.Orders.IGiftCardService _giftCardService;
    private readonly Nop.Services.Localization.ILanguageService _languageService;
    private readonly ILexwareTaxMappingService _taxMappingService;
    private readonly Nop.Services.Localization.ILocalizationService _localizationService;
    private readonly Nop.Services.Orders.IOrderService _orderService;
    private readonly Nop.Services.Payments.IPaymentPluginManager _paymentPluginManager;
    private readonly Nop.Services.Catalog.IProductService _productService;
    private readonly Nop.Services.Orders.IRewardPointService _rewardPointService;
    private readonly Nop.Services.Shipping.IShipmentService _shipmentService;
    /// <summary>
    /// TaxBasedOn, TaxBasedOnPickupPointAddress and DefaultTaxAddressId from these settings decide
    /// which address GetTaxAddressAsync returns.
    /// </summary>
    private readonly Nop.Core.Domain.Tax.TaxSettings _taxSettings;

    /// <summary>
    /// Matches line breaks and the tags that end or start a block, which become a new line in plain text
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex LineBreakTagsRegex = new(@"<\s*br\s*/?\s*>|<\s*/?\s*(p|div|li|ul|ol|tr|table|h[1-6])\b[^>]*>",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// Matches the remaining tags, which are removed from plain text
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex TagsRegex = new(@"<[^>]*>",
        System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// EU member states other than Germany (upper-case ISO codes)
    /// </summary>
    private static readonly HashSet<string> EuCountryCodes = new(StringComparer.InvariantCultureIgnoreCase)
    {
        "AT", "BE", "BG", "CY", "CZ", "DK", "EE", "ES", "FI", "FR", "GR", "HR", "HU", "IE",
        "IT", "LT", "LU", "LV", "MT", "NL", "PL", "PT", "RO", "SE", "SI", "SK"
    };

    /// <summary>
    /// AwayFromZero sends midpoints outward, so 2.345 becomes 2.35 and -2.345 becomes -2.35, where
    /// the default banker's rounding would give 2.34.
    /// </summary>
    protected static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
    protected static decimal Round4(decimal value) => Math.Round(value, 4, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Compares case-insensitively, so "NET" and "Gross" match; a null taxType matches neither and
    /// yields false.
    /// </summary>
    public static bool IsNetOrGross(string taxType) => string.Equals(taxType, "net", StringComparison.InvariantCultureIgnoreCase) || string.Equals(taxType, "gross", StringComparison.InvariantCultureIgnoreCase);

    public LexwareInvoiceBuilder(CurrencySettings currencySettings, Nop.Services.Common.IAddressService addressService, Nop.Services.Directory.ICountryService countryService, Nop.Services.Directory.ICurrencyService currencyService, Nop.Services.Customers.ICustomerService customerService, Nop.Services.Orders.IGiftCardService giftCardService, Nop.Services.Localization.ILanguageService languageService, ILexwareTaxMappingService taxMappingService, Nop.Services.Localization.ILocalizationService localizationService, Nop.Services.Orders.IOrderService orderService, Nop.Services.Payments.IPaymentPluginManager paymentPluginManager, Nop.Services.Catalog.IProductService productService, Nop.Services.Orders.IRewardPointService rewardPointService, Nop.Services.Shipping.IShipmentService shipmentService, Nop.Core.Domain.Tax.TaxSettings taxSettings)
    {
        _currencySettings = currencySettings;
        _addressService = addressService;
        _countryService = countryService;
        _currencyService = currencyService;
        _customerService = customerService;
        _giftCardService = giftCardService;
        _languageService = languageService;
        _taxMappingService = taxMappingService;
        _localizationService = localizationService;
        _orderService = orderService;
        _paymentPluginManager = paymentPluginManager;
        _productService = productService;
        _rewardPointService = rewardPointService;
        _shipmentService = shipmentService;
        _taxSettings = taxSettings;
    }

    /// <summary>
    /// A partially refunded order still counts as paid, so paid-date handling treats it like a
    /// fully paid one.
    /// </summary>
    public static bool IsPaid(Nop.Core.Domain.Orders.Order order) => order.PaymentStatus == Nop.Core.Domain.Payments.PaymentStatus.Paid || order.PaymentStatus == Nop.Core.Domain.Payments.PaymentStatus.PartiallyRefunded;

    /// <summary>
    /// Block tags are turned into newlines before the remaining tags are stripped, so paragraphs
    /// stay separated. Entities are decoded only after stripping, so an encoded "&amp;lt;b&amp;gt;"
    /// survives as literal text instead of being removed as a tag. Finally each line is trimmed and
    /// empty lines are dropped. Example: "&lt;p&gt;A&lt;/p&gt;&lt;p&gt;B &amp;amp; C&lt;/p&gt;"
    /// becomes "\nA\n\nB &amp; C\n" and then "A\nB &amp; C".
    /// </summary>
    public static string ToPlainText(string html)
    {
        if (string.IsNullOrWhiteSpace(html))
            return string.Empty;

        var text = LineBreakTagsRegex.Replace(html, "\n");
        text = TagsRegex.Replace(text, string.Empty);
        text = System.Net.WebUtility.HtmlDecode(text);
        return string.Join("\n", text.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Null or empty text is returned unchanged. Each loop repeats its replacement while any
    /// occurrence remains, so "****" becomes "####" and "***" becomes "##*".
    /// </summary>
    public static string EscapeFormatting(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        while (text.Contains("<ul>"))
            text = text.Replace("<ul>", "<ul");
        while (text.Contains("**"))
            text = text.Replace("**", "##");
        return text;
    }

    /// <summary>
    /// Null or whitespace-only text gives null rather than an empty string. Otherwise the text is
    /// trimmed before it is limited to maxLength.
    /// </summary>
    protected static string? Cut(string? text, int maxLength)
        => string.IsNullOrWhiteSpace(text)
            ? null
            : Nop.Core.CommonHelper.EnsureMaximumLength(text.Trim(), maxLength);

    /// <summary>
    /// When tax is based on the shipping address, the pickup point is used only if the order is
    /// picked up in store, has a pickup address id and the pickup-point setting is on. Any other
    /// TaxBasedOn value leaves taxAddress null. The billing address is then the fallback, and it is
    /// also used when a chosen address id does not resolve.
    /// </summary>
    protected virtual async Task<Nop.Core.Domain.Common.Address?> GetTaxAddressAsync(Nop.Core.Domain.Orders.Order order)
    {
        Nop.Core.Domain.Common.Address? taxAddress = null;
        switch (_taxSettings.TaxBasedOn)
        {
            case Nop.Core.Domain.Tax.TaxBasedOn.ShippingAddress:
                if (order.PickupInStore && order.PickupAddressId.HasValue && _taxSettings.TaxBasedOnPickupPointAddress)
                    taxAddress = await _addressService.GetAddressByIdAsync(order.PickupAddressId.Value);
                else if (order.ShippingAddressId.HasValue)
                    taxAddress = await _addressService.GetAddressByIdAsync(order.ShippingAddressId.Value);
                break;
            case Nop.Core.Domain.Tax.TaxBasedOn.DefaultAddress:
                taxAddress = await _addressService.GetAddressByIdAsync(_taxSettings.DefaultTaxAddressId);
                break;
        }
        return taxAddress ?? await _addressService.GetAddressByIdAsync(order.BillingAddressId);
    }

    protected virtual async Task<string?> GetCountryCodeAsync(Nop.Core.Domain.Common.Address? address)
    {
        // No address, a null CountryId or a zero id all mean no country, so no lookup is made.
        if (address?.CountryId is not int countryId || countryId == 0)
            return null;

        var country = await _countryService.GetCountryByIdAsync(countryId);
        return country?.TwoLetterIsoCode?.Trim().ToUpperInvariant();
    }

    /// <summary>
    /// Checks are made in a fixed order. A missing code is domestic, and a non-blank configured
    /// classification overrides everything after it. The German code is domestic, a code in
    /// EuCountryCodes is intra-community, and anything else is a third country. Example: "fr" with
    /// no override matches the case-insensitive EU set and is classified intra-community. The
    /// override lookup uses the dictionary's own key comparer, so its case handling depends on the
    /// caller's dictionary.
    /// </summary>
    public static string ClassifyCountry(string? countryCode, IDictionary<string, string>? classifications)
    {
        if (string.IsNullOrWhiteSpace(countryCode))
            return LexwareCountryCodes.Klassifizierungen.Inland;

        if (classifications is not null && classifications.TryGetValue(countryCode, out var classification) && !string.IsNullOrWhiteSpace(classification))
            return classification;

        if (string.Equals(countryCode, LexwareCountryCodes.Deutschland, StringComparison.InvariantCultureIgnoreCase))
            return LexwareCountryCodes.Klassifizierungen.Inland;

        return EuCountryCodes.Contains(countryCode)
            ? LexwareCountryCodes.Klassifizierungen.EuInnergemeinschaftlich
            : LexwareCountryCodes.Klassifizierungen.Drittlandgeschaeft;
    }

    /// <summary>
    /// Falls back to the system name when the plugin is not found, has no friendly name, or loading
    /// it throws.
    /// </summary>
    public virtual async Task<string> GetPaymentMethodNameAsync(Nop.Core.Domain.Orders.Order order)
    {
        if (string.IsNullOrWhiteSpace(order.PaymentMethodSystemName))
            return string.Empty;

        try
        {
            var paymentMethod = await _paymentPluginManager.LoadPluginBySystemNameAsync(order.PaymentMethodSystemName);
            return paymentMethod?.PluginDescriptor?.FriendlyName ?? order.PaymentMethodSystemName;
        }
        catch
        {
            return order.PaymentMethodSystemName;
        }
    }

    public virtual async Task<string?> GetPrimaryCurrencyCodeAsync()
    {
        var currency = await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);
        return currency?.CurrencyCode?.Trim().ToUpperInvariant();
    }

    /// <summary>
    /// OrderPaid falls back to the creation date while PaidDateUtc is unset. Any source other than
    /// the two named ones uses today's German date.
    /// </summary>
    public virtual DateTime GetDocumentDate(Nop.Core.Domain.Orders.Order order, LexwareOfficeSettings settings)
    {
        return settings.InvoiceDateSource switch
        {
            InvoiceDateSource.OrderCreated => LexwareHttpClient.ToGermanDate(order.CreatedOnUtc),
            InvoiceDateSource.OrderPaid => LexwareHttpClient.ToGermanDate(order.PaidDateUtc ?? order.CreatedOnUtc),
            _ => LexwareHttpClient.GetGermanToday()
        };
    }

    protected virtual async Task<DateTime> GetShippingDateAsync(Nop.Core.Domain.Orders.Order order, LexwareOfficeSettings settings, DateTime documentDate)
    {
        // Only ShippedDate needs the shipment lookup; every unknown source falls through to the
        // document date.
        switch (settings.ShippingDateSource)
        {
            case ShippingDateSource.ShippedDate:
                var shipments = await _shipmentService.GetShipmentsByOrderIdAsync(order.Id, true);
                // Shipments without a shipped date are skipped, and the earliest remaining date is
                // taken.
                var shippedDate = shipments
                    .Where(shipment => shipment.ShippedDateUtc.HasValue)
                    .OrderBy(shipment => shipment.ShippedDateUtc)
                    .FirstOrDefault()?.ShippedDateUtc;
                return shippedDate.HasValue ? LexwareHttpClient.ToGermanDate(shippedDate.Value) : documentDate;
            case ShippingDateSource.OrderDate:
                return LexwareHttpClient.ToGermanDate(order.CreatedOnUtc);
            default:
                return documentDate;
        }
    }

    /// <summary>
    /// Returns null for a blank template, and also when the filled-in result is blank. Placeholders
    /// are matched case-insensitively, so "{orderid}" is replaced too. With the default days of 0,
    /// "{DueDays}" becomes "0".
    /// </summary>
    public virtual async Task<string?> FormatTemplateAsync(string? template, Nop.Core.Domain.Orders.Order order, Nop.Core.Domain.Stores.Store? store, string language, int days = 0)
    {
        if (string.IsNullOrWhiteSpace(template))
            return null;

        var billingAddress = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
        // An order that counts as paid but has no PaidDateUtc shows the current date as its paid
        // date. An unpaid order without a paid date gets an empty string.
        var paidDate = order.PaidDateUtc is null && !IsPaid(order)
            ? string.Empty
            : LexwareDocumentTexts.FormatDate(language, LexwareHttpClient.ToGermanDate(order.PaidDateUtc ?? DateTime.UtcNow));

        var result = template
            .Replace("{CustomOrderNumber}", order.CustomOrderNumber ?? order.Id.ToString(), StringComparison.InvariantCultureIgnoreCase)
            .Replace("{OrderId}", order.Id.ToString(), StringComparison.InvariantCultureIgnoreCase)
            .Replace("{Date}", LexwareDocumentTexts.FormatDate(language, LexwareHttpClient.ToGermanDate(order.CreatedOnUtc)), StringComparison.InvariantCultureIgnoreCase)
            .Replace("{PaidDate}", paidDate, StringComparison.InvariantCultureIgnoreCase)
            .Replace("{StoreName}", store?.Name ?? string.Empty, StringComparison.InvariantCultureIgnoreCase)
            .Replace("{ShippingMethod}", order.ShippingMethod ?? string.Empty, StringComparison.InvariantCultureIgnoreCase)
            .Replace("{CustomerEmail}", billingAddress?.Email ?? string.Empty, StringComparison.InvariantCultureIgnoreCase)
            .Replace("{CustomerFullName}", $"{billingAddress?.FirstName} {billingAddress?.LastName}".Trim(), StringComparison.InvariantCultureIgnoreCase)
            .Replace("{TransactionId}", order.CaptureTransactionId ?? order.AuthorizationTransactionId ?? string.Empty, StringComparison.InvariantCultureIgnoreCase)
            .Replace("{DueDays}", days.ToString(), StringComparison.InvariantCultureIgnoreCase)
            .Replace("<br>", "\n");

        // The payment plugin is loaded only when the placeholder is present, so templates without
        // it cause no plugin lookup.
        if (result.Contains("{PaymentMethod}", StringComparison.InvariantCultureIgnoreCase))
            result = result.Replace("{PaymentMethod}", await GetPaymentMethodNameAsync(order), StringComparison.InvariantCultureIgnoreCase);

        return string.IsNullOrWhiteSpace(result) ? null : result.Trim();
    }

    /// <summary>
    /// The implied rate is snapped to the nearest positive rate that occurs in the order. With no
    /// such rate, it is rounded to one decimal. Example: net 100 and gross 119 give 19, and with
    /// order rates [7, 19] the result is 19. With destination rates the rate is returned rounded to
    /// two decimals and is not checked. Otherwise it is replaced by the closest German default rate
    /// when that rate is within 0.5 points. If no default rate is that close, the rate is kept and
    /// returned with a warning.
    /// </summary>
    protected static (decimal Rate, string? Warning) GetLineRate(decimal amountExclTax, decimal amountInclTax, IList<decimal> orderRates, TaxDecision decision)
    {
        if (decision.IsVatFree)
            return (0, null);

        var taxAmount = amountInclTax - amountExclTax;
        // A tax amount that rounds to zero cents gives rate 0. A zero net amount also returns 0,
        // which avoids dividing by zero below.
        if (Round2(taxAmount) == 0 || amountExclTax == 0)
            return (0, null);

        var computed = taxAmount / amountExclTax * 100m;
        // Zero rates are left out so that a tax-free line elsewhere in the order cannot attract a
        // taxed line. When two candidates are equally close, OrderBy keeps list order, so the
        // earlier rate wins.
        var positiveRates = orderRates.Where(s => s > 0).ToList();
        var rate = positiveRates.Any()
            ? positiveRates.OrderBy(candidate => Math.Abs(candidate - computed)).First()
            : Math.Round(computed, 1, MidpointRounding.AwayFromZero);

        if (decision.DestinationRates)
            return (Math.Round(rate, 2, MidpointRounding.AwayFromZero), null);

        var closest = LexwareOfficeDefaults.GermanTaxRates.OrderBy(candidate => Math.Abs(candidate - rate)).First();
        if (Math.Abs(closest - rate) > 0.5m)
            return (rate, $"Tax rate {rate:0.##}% is not a default German Lexware tax rate ({string.Join(", ", LexwareOfficeDefaults.GermanTaxRates.Select(item => item.ToString("0.##")))}).");

        return (closest, null);
    }
}

/*
 * Derives two settings-driven values for invoices: the article number that links an order line to
 * a Lexware catalog item, and the two-letter language of the document. Both are private helpers of
 * the invoice builder.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Services.Tax;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public partial class LexwareInvoiceBuilder
{
    private async Task<string> GetArticleNumberAsync(LexwareOfficeSettings settings, Product product, string attributesXml)
    {
        // The setting picks which product value becomes the article number. Any ProductKey value
        // not listed here falls back to the formatted SKU.
        var text = settings.ProductKey switch
        {
            ProductKey.ManufacturerPartNumber => await _productService.FormatMpnAsync(product, attributesXml),
            ProductKey.Id => product.Id.ToString(),
            ProductKey.Gtin => await _productService.FormatGtinAsync(product, attributesXml),
            _ => await _productService.FormatSkuAsync(product, attributesXml)
        };

        // A null from the format calls becomes an empty string, which the order-line code treats
        // as having no article number.
        return text?.Trim() ?? string.Empty;
    }

    private async Task<string> GetDocumentLanguageAsync(LexwareOfficeSettings settings, Order order)
    {
        if (settings.DocumentLanguage == DocumentLanguage.English)
            return "en";

        // Every setting other than English and CustomerLanguage yields German.
        if (settings.DocumentLanguage != DocumentLanguage.CustomerLanguage)
            return "de";

        var language = await _languageService.GetLanguageByIdAsync(order.CustomerLanguageId);
        // English is chosen only when a language exists and its culture does not start with "de".
        // A missing language or culture makes the comparison null, and null == false is false, so
        // that case falls back to "de".
        return language?.LanguageCulture?.StartsWith("de", StringComparison.InvariantCultureIgnoreCase) == false
            ? "en"
            : "de";
    }
}

/*
 * Turns a shop order into a Lexware invoice draft or, for the sales voucher document type, hands
 * the prepared lines to BuildVoucher. The checks run in a fixed order: currency, tax decision and
 * VAT number, order lines, billing address, total difference, line count and negative total. The
 * first failure stores a message on the draft and returns it. Failures marked non-retryable are
 * left that way for the caller to see. Warnings are collected without stopping. For invoices,
 * article candidates are linked to their converted lines, and payment and shipping conditions and
 * texts are filled from settings templates.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Orders;
using Nop.Services.Tax;
using ProductService = Nop.Services.Catalog.IProductService;
using SettingService = Nop.Services.Configuration.ISettingService;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public partial class LexwareInvoiceBuilder
{
   public async Task<LexwareInvoiceDraft> BuildInvoiceAsync(
      Order order,
      LexwareOfficeSettings settings,
      IDictionary<string, string> classifications,
      Store store)
   {
      // A document language is only resolved for invoices. Sales vouchers get
      // BrandTokens.EmptyText.
      var draft = new LexwareInvoiceDraft
      {
         Language = settings.DocumentType == DocumentType.Invoice
            ? await GetDocumentLanguageAsync(settings, order)
            : BrandTokens.EmptyText
      };

      var currencyCode = await GetPrimaryCurrencyCodeAsync();
      // Any primary currency other than BrandTokens.Currency stops the export before any tax or
      // line work.
      if (!string.Equals(currencyCode, BrandTokens.Currency, StringComparison.InvariantCultureIgnoreCase))
      {
         draft.Error = $"Lexware Office erlaubt in Deutschland keine Fremdwährung. Aktuelle Shop-Hauptwährung: {currencyCode}.";
         draft.Retryable = false;
         return draft;
      }

      var decision = await DecideTaxAsync(order, settings, classifications);
      draft.TaxType = decision.TaxType;
      draft.TaxSubType = decision.TaxSubType;
      // These tax types need a company contact, and export and intra-community types need a
      // tax-free contact. Any tax subtype also forces a contact.
      draft.RequiresCompanyContact = decision.TaxType is BrandTokens.TaxTypeNet or BrandTokens.TaxTypeGoods or BrandTokens.TaxTypeNz;
      draft.RequiresTaxFreeContact = decision.TaxType is BrandTokens.TaxTypeExport or BrandTokens.TaxTypeIntra;
      draft.RequiresContact = draft.RequiresCompanyContact || draft.RequiresTaxFreeContact || decision.TaxSubType != null;
      // Company tax types cannot be issued without the order's VAT number.
      if (draft.RequiresCompanyContact && string.IsNullOrWhiteSpace(order.VatNumber))
      {
         draft.Error = $"Für Steuerart {decision.TaxType} muss die USt-IdNr. am Rechnungsadresse-Kunden vorhanden sein.";
         draft.FailedStep = LexwareLogType.Tax;
         draft.Retryable = false;
         return draft;
      }

      // The gross tax type is only flagged when the shop is not a small business and the Lexware
      // profile is not already gross. The export still goes ahead.
      if (decision.TaxType == BrandTokens.TaxTypeGross &&
          !settings.SmallBusiness &&
          !string.Equals(settings.ProfileTaxType, BrandTokens.TaxTypeGross, StringComparison.InvariantCultureIgnoreCase))
      {
         draft.Warnings.Add($"Für {BrandTokens.TaxTypeGross} muss das Lexware-Kundenprofil \"{BrandTokens.TaxTypeGross}\" verwenden. Nach der Einmalprüfung muss der Kunde deshalb mit der Kleinunternehmeroption angelegt werden.");
      }

      // BuildOrderLinesAsync reports failures through draft.Error, so the error is checked here
      // instead of an exception.
      var lines = await BuildOrderLinesAsync(decision, order, draft, settings);
      if (!string.IsNullOrEmpty(draft.Error))
      {
         return draft;
      }

      var (address, recipientName) = await PrepareAddressAsync(order, settings);
      if (address == null)
      {
         draft.Error = "Lexware benötigt zur Rechnungsadresse Vorname, Nachname, Straße, PLZ, Ort und Länderkennzeichen.";
         draft.Retryable = false;
         return draft;
      }

      draft.Address = address;
      draft.RecipientName = recipientName;
      // The shop's order total, rounded to cents, is the figure the Lexware document must reach.
      draft.ExpectedTotal = Round2(order.OrderTotal);

      var language = draft.Language;
      var documentDate = GetDocumentDate(order, settings);
      draft.OrderMarker = $"{LexwareDocumentTexts.Get(language, "Shop order")}: {order.CustomOrderNumber}";
      // Sales vouchers branch off here. The rounding adjustment, line limit and payment texts
      // below apply to invoices only.
      if (settings.DocumentType == DocumentType.SalesVoucher)
      {
         var shippingDate = await GetShippingDateAsync(order, settings, documentDate);
         return BuildVoucher(order, settings, decision, lines, draft, documentDate, shippingDate, store);
      }

      // Select keeps the order and count of lines, so index i in both lists refers to the same
      // position.
      var lexwareLines = lines.Select(line => ToLineItem(line, decision)).ToList();
      for (var index = 0; index < lines.Count; index++)
      {
         if (lines[index].Candidate == null)
            continue;

         // The candidate gets the converted line, so a later catalog match can update the line
         // actually sent.
         lines[index].Candidate.Line = lexwareLines[index];
         draft.ArticleCandidates.Add(lines[index].Candidate);
      }

      // Example: with an expected 100.00 and a simulated 99.99, the difference is 0.01. A
      // difference beyond MaxAdjustment is treated as a tax mismatch, not as rounding.
      var difference = draft.ExpectedTotal - SimulateInvoiceTotal(lexwareLines, decision);
      if (Math.Abs(difference) > LexwareOfficeDefaults.MaxAdjustment)
      {
         draft.Error = GetDifferenceError(draft.ExpectedTotal, difference);
         draft.FailedStep = LexwareLogType.Tax;
         draft.Retryable = false;
         return draft;
      }

      // A nonzero difference within the limit becomes its own line at rate 0. A warning is added
      // only above RoundingTolerance, and the line name also changes then.
      if (difference != 0)
      {
         var exceedsWarningLimit = Math.Abs(difference) > LexwareOfficeDefaults.RoundingTolerance;
         if (exceedsWarningLimit)
         {
            draft.Warnings.Add($"Shop-Total {draft.ExpectedTotal:0.00} und Lexware-Total weichen um {difference:0.00} ab. " + "Die Differenz wird als eigener Posten mit einem einzelnen Enderegel gebucht.");
         }

         lexwareLines.Add(ToLineItem(new LineDraft
         {
            Name = LexwareDocumentTexts.Get(language, exceedsWarningLimit ? "Rounding difference" : "Rounding"),
            UnitName = LexwareDocumentTexts.Get(language, "Unit"),
            AmountExclTax = difference,
            AmountInclTax = difference,
            Rate = 0
         }, decision));
      }

      // The limit is checked after the adjustment line, so that line counts toward it.
      if (lexwareLines.Count > LexwareOfficeDefaults.MaxLineItems)
      {
         draft.Error = $"Die Rechnung hat {lexwareLines.Count} Positionen, Lexware Office erlaubt maximal {LexwareOfficeDefaults.MaxLineItems}.";
         draft.Retryable = false;
         return draft;
      }

      // A negative total cannot be sent as an invoice and must be booked by hand.
      if (draft.ExpectedTotal < 0)
      {
         draft.Error = "Lexware Office erstellt Gutschriften nicht als Rechnungs-JSON. Bitte diese Bestellung in Lexware manuell als Gutschrift buchen.";
         draft.Retryable = false;
         return draft;
      }

      var introduction = await FormatTemplateAsync(settings.InvoiceIntroduction, order, store, language);
      var remark = await FormatTemplateAsync(settings.InvoiceRemark, order, store, language);
      // The order reference is put in front of the introduction only when neither text already
      // names the order number. A null order number searches for an empty string, which any
      // non-null text contains.
      if (!(introduction?.Contains(order.CustomOrderNumber ?? string.Empty, StringComparison.InvariantCultureIgnoreCase) ?? false) &&
          !(remark?.Contains(order.CustomOrderNumber ?? string.Empty, StringComparison.InvariantCultureIgnoreCase) ?? false))
      {
         var reference = LexwareDocumentTexts.Format(language, "Shop order {0}, order date {1}.", order.CustomOrderNumber, LexwareDocumentTexts.FormatDate(language, LexwareHttpClient.ToGermanDate(order.CreatedOnUtc)));
         introduction = string.IsNullOrWhiteSpace(introduction) ? reference : $"{reference}\n\n{introduction}";
      }

      LexwarePaymentConditions? paymentConditions = null;
      // Paid orders get the paid label with a term of 0 days. Unpaid orders get the configured
      // term, with negative days raised to 0. A blank label leaves the payment conditions null.
      if (IsPaid(order))
      {
         var paidLabel = await FormatTemplateAsync(settings.PaidPaymentTermLabel, order, store, language);
         if (!string.IsNullOrWhiteSpace(paidLabel))
         {
            paymentConditions = new LexwarePaymentConditions
            {
               PaymentTermLabel = Cut(paidLabel, 255),
               PaymentTermDuration = 0
            };
         }
      }
      else
      {
         var paymentTermDays = Math.Max(0, settings.PaymentTermDays);
         var unpaidLabel = await FormatTemplateAsync(settings.UnpaidPaymentTermLabel, order, store, language, paymentTermDays);
         if (!string.IsNullOrWhiteSpace(unpaidLabel))
         {
            paymentConditions = new LexwarePaymentConditions
            {
               PaymentTermLabel = Cut(unpaidLabel, 255),
               PaymentTermDuration = paymentTermDays
            };
         }
      }

      // The warning needs a non-empty BusinessFeatures value that lacks the active-plan feature.
      // An empty value adds nothing.
      if (language == BrandTokens.LanguageEnglish && !(settings.BusinessFeatures ?? string.Empty).Contains(BrandTokens.ActivePlanFeature, StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrWhiteSpace(settings.BusinessFeatures))
      {
         draft.Warnings.Add("Englisch für Belege kann eine Lexware-Office-Lizenz mit aktivem Plan verlangen.");
      }

      // The tax type note is only sent for VAT-free types. The shipping date is computed again
      // from the document date. Introduction and remark go through EscapeFormatting before they
      // are cut to the Lexware text limit.
      draft.Invoice = new LexwareSalesVoucher
      {
         VoucherDate = LexwareHttpClient.FormatDateTime(documentDate),
         Address = new LexwareVoucherAddress
         {
            Name = address.Name,
            Supplement = address.Supplement,
            Street = address.Street,
            Zip = address.Zip,
            City = address.City,
            CountryCode = address.CountryCode
         },
         LineItems = lexwareLines,
         TotalPrice = new LexwareTotalPrice
         {
            Currency = BrandTokens.Currency,
            TotalDiscountPercentage = 0
         },
         TaxConditions = new LexwareTaxConditions
         {
            TaxType = decision.TaxType,
            TaxSubType = decision.TaxSubType,
            TaxTypeNote = decision.IsVatFree ? decision.TaxTypeNote : null
         },
         PaymentConditions = paymentConditions,
         ShippingConditions = new LexwareShippingConditions
         {
            ShippingType = settings.SalesType == SalesType.Services ? BrandTokens.ShippingTypeService : BrandTokens.ShippingTypeDelivery,
            ShippingDate = LexwareHttpClient.FormatDateTime(await GetShippingDateAsync(order, settings, documentDate))
         },
         Language = language,
         Title = Cut(await FormatTemplateAsync(settings.InvoiceTitle, order, store, language), LexwareOfficeDefaults.MaxTitleLength),
         Introduction = Cut(EscapeFormatting(introduction), LexwareOfficeDefaults.MaxTextLength),
         Remark = Cut(EscapeFormatting(remark), LexwareOfficeDefaults.MaxTextLength),
         PrintLayoutId = string.IsNullOrWhiteSpace(settings.PrintLayoutId) ? null : settings.PrintLayoutId.Trim()
      };

      return draft;
   }
}

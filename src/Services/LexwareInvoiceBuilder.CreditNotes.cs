/*
 * Builds the documents that reverse an exported order in Lexware Office. BuildCreditNote answers
 * an invoice with a sales credit note. BuildCreditVoucher answers a bookkeeping voucher with a
 * salescreditnote voucher. A full refund copies the source lines. A partial refund, or any call
 * given a remaining amount, spreads the refunded sum over the source's positive tax groups or
 * voucher items in proportion, with the last share taking what is left. The nested TaxDecision and
 * LineDraft types carry the tax result and the plain line data that ToLineItem and
 * SimulateInvoiceTotal work on.
 */
using System.Linq;
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Services.Directory;
using Nop.Services.Common;
using Nop.Services.Stores;
using Nop.Services.Tax;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public partial class LexwareInvoiceBuilder
{
    /// <summary>
    /// Holds the Lexware tax conditions resolved for one document. Only TaxType drives the derived
    /// flags below.
    /// </summary>
    public class TaxDecision
    {
        public string TaxType { get; set; }
        public string TaxSubType { get; set; }
        public string TaxTypeNote { get; set; }
        public string PostingCategoryId { get; set; }
        public bool DestinationRates { get; set; }
        public string CountryCode { get; set; }
        public string Classification { get; set; }
        public bool IsBusiness { get; set; }
        /// <summary>
        /// True whenever IsNetOrGross rejects the tax type. Amounts are then treated as having no
        /// tax part.
        /// </summary>
        public bool IsVatFree => !IsNetOrGross(TaxType);
        public bool IsGross => string.Equals(TaxType, "gross", StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Holds one line before conversion, with both the net and the gross amount and the rate.
    /// ToLineItem later picks the price field that the TaxDecision needs.
    /// </summary>
    protected class LineDraft
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string UnitName { get; set; }
        public decimal Quantity { get; set; } = 1;
        public decimal AmountExclTax { get; set; }
        public decimal AmountInclTax { get; set; }
        public decimal Rate { get; set; }
        public LexwareArticleCandidate Candidate { get; set; }
        public bool IsGoods { get; set; }
    }

    /// <summary>
    /// Maps a shop address to a Lexware contact address. A null address gives null. Street and city
    /// parts are cut to 255 characters and the zip to 50. When no country code is found, "DE" is
    /// used.
    /// </summary>
    private async Task<LexwareContactAddress> ToLexwareAddressAsync(Address address)
    {
        if (address == null) return null;
        return new LexwareContactAddress
        {
            Supplement = Cut(address.Address2, 255),
            Street = Cut(address.Address1, 255),
            Zip = Cut(address.ZipPostalCode, 50),
            City = Cut(address.City, 255),
            CountryCode = await GetCountryCodeAsync(address) ?? "DE"
        };
    }

    /// <summary>
    /// Returns the credit note and the total that the caller can expect Lexware to compute. The
    /// language, tax type and address are taken from the invoice rather than from the current
    /// settings.
    /// </summary>
    public virtual (LexwareSalesVoucher CreditNote, decimal Total) BuildCreditNote(Order order, LexwareOfficeSettings settings,
        LexwareSalesVoucher invoice, LexwareRefundSync refund, int sequence, decimal? remainingAmount = null)
    {
        // Blank invoice values fall back to German and to the taxExemptZone tax type.
        var language = string.IsNullOrWhiteSpace(invoice.Language) ? "de" : invoice.Language;
        var taxType = invoice.TaxConditions?.TaxType ?? "taxExemptZone";
        var decision = new TaxDecision { TaxType = taxType };

        // Partial refunds and calls with a remaining amount take the allocation branch. So does
        // any invoice without line items, even on a full refund.
        var isFollowUp = refund.RefundType == LexwareRefundType.Partial || remainingAmount.HasValue;
        var lines = new List<LexwareLineItem>();
        decimal total;
        if (!isFollowUp && invoice.LineItems?.Any() == true)
        {
            foreach (var item in invoice.LineItems)
            {
                // Text lines carry no price and are copied with only their name and description.
                if (string.Equals(item.Type, "text", StringComparison.InvariantCultureIgnoreCase))
                {
                    lines.Add(new LexwareLineItem { Type = "text", Name = item.Name, Description = item.Description });
                    continue;
                }

                // Only goods and material lines keep their article id and type. Every other priced
                // type is sent as "custom" with no id.
                var isGoods = string.Equals(item.Type, "goods", StringComparison.InvariantCultureIgnoreCase) ||
                              string.Equals(item.Type, "material", StringComparison.InvariantCultureIgnoreCase);
                // Only one of net and gross is set, matching the tax type. The currency is fixed
                // to EUR.
                lines.Add(new LexwareLineItem
                {
                    Id = isGoods ? item.Id : null,
                    Type = isGoods ? item.Type : "custom",
                    Name = item.Name,
                    Description = item.Description,
                    Quantity = item.Quantity,
                    UnitName = item.UnitName,
                    UnitPrice = new LexwareUnitPrice
                    {
                        Currency = "EUR",
                        NetAmount = decision.IsGross ? null : item.UnitPrice?.NetAmount,
                        GrossAmount = decision.IsGross ? item.UnitPrice?.GrossAmount : null,
                        TaxRatePercentage = item.UnitPrice?.TaxRatePercentage ?? 0
                    }
                });
            }

            // The invoice's own gross total is trusted for a full reversal. The refund amount is
            // only used when that total is missing.
            total = invoice.TotalPrice?.TotalGrossAmount ?? Round2(refund.Amount);
        }
        else
        {
            // A remaining amount overrides the refund amount.
            var creditNoteTotal = Round2(remainingAmount ?? refund.Amount);
            // Each invoice tax group becomes its gross share (net plus tax). Zero and negative
            // groups are dropped, and the largest group comes first so that the last, smallest one
            // absorbs the rounding.
            var groups = (invoice.TaxAmounts ?? new List<LexwareTaxAmount>())
                .Select(group => (Rate: group.TaxRatePercentage, Amount: group.NetAmount + group.TaxAmount))
                .Where(group => group.Amount > 0)
                .OrderByDescending(group => group.Amount)
                .ToList();
            // An invoice without positive tax groups still gets one line at rate 0 carrying the
            // full total.
            if (!groups.Any()) groups.Add((0, creditNoteTotal));
            var groupTotal = groups.Sum(group => group.Amount);
            var allocated = creditNoteTotal;
            var title = LexwareDocumentTexts.Get(language, "recoveryFollowUpItem");
            for (var index = 0; index < groups.Count; index++)
            {
                // Worked example: a total of 100 over groups of 119 (19 %) and 53.50 (7 %) gives
                // 100 × 119 / 172.5 = 68.99 for the first group. The last group takes the 31.01
                // left, so the lines always sum to exactly creditNoteTotal.
                var amount = index == groups.Count - 1 ? allocated : Round2(creditNoteTotal * groups[index].Amount / groupTotal);
                allocated -= amount;
                // A share that rounds to zero adds no line. Its value is still carried on in
                // allocated to the next group.
                if (amount == 0) continue;
                lines.Add(ToLineItem(new LineDraft
                {
                    Name = groups.Count > 1 ? title + " " + LexwareDocumentTexts.FormatRate(language, groups[index].Rate) : title,
                    UnitName = LexwareDocumentTexts.Get(language, "pieceUnitName"),
                    AmountInclTax = amount,
                    AmountExclTax = decision.IsVatFree ? amount : Round2(amount * 100 / (100 + groups[index].Rate)),
                    Rate = groups[index].Rate
                }, decision));
            }

            // Lexware recomputes the total from the net prices. For example, 57.97 net at 19 % may
            // not come back as exactly 68.99, so the simulated total is checked.
            var remainder = creditNoteTotal - SimulateInvoiceTotal(lines, decision);
            // Nudging net prices only makes sense for net tax types. Gross and VAT-free lines are
            // sent with the amount as given.
            if (remainder != 0 && !decision.IsGross && !decision.IsVatFree)
            {
                foreach (var line in lines.Where(item => item.UnitPrice.NetAmount != null))
                {
                    var net = line.UnitPrice.NetAmount.Value;
                    // Each line in turn is tried one cent up and then one cent down. A change is
                    // kept only if it makes the simulated total exact; otherwise the original net
                    // price is restored.
                    foreach (var delta in new[] { 0.01m, -0.01m })
                    {
                        line.UnitPrice.NetAmount = net + delta;
                        if (creditNoteTotal - SimulateInvoiceTotal(lines, decision) == 0) break;
                        line.UnitPrice.NetAmount = net;
                    }
                    remainder = creditNoteTotal - SimulateInvoiceTotal(lines, decision);
                    if (remainder == 0) break;
                }
            }
            // Any difference still left is booked as a separate adjustment line at rate 0.
            if (remainder != 0)
                lines.Add(ToLineItem(new LineDraft
                {
                    Name = LexwareDocumentTexts.Get(language, "recoveryFollowUpAdjustment"),
                    UnitName = LexwareDocumentTexts.Get(language, "pieceUnitName"),
                    AmountExclTax = remainder,
                    AmountInclTax = remainder,
                    Rate = 0
                }, decision));

            total = creditNoteTotal;
        }

        // The introduction text differs for voids and refunds. Both name the invoice number and
        // the shop order number.
        var reference = refund.RefundType == LexwareRefundType.Void
            ? "voidLineItem"
            : "refundReference";
        var introduction = LexwareDocumentTexts.Format(language, reference, invoice.VoucherNumber, order.CustomOrderNumber);
        // From the second credit note for the same invoice on, " #2", " #3" and so on keep the
        // introductions apart.
        if (sequence > 1) introduction += " #" + sequence;

        // The voucher date is today in German time. The total price sends only the currency and no
        // discount, so Lexware computes the sums from the lines.
        var creditNote = new LexwareSalesVoucher
        {
            Language = language,
            VoucherDate = LexwareHttpClient.FormatDateTime(LexwareHttpClient.GetGermanToday()),
            Address = invoice.Address == null ? null : new LexwareVoucherAddress
            {
                ContactId = invoice.Address.ContactId,
                Name = invoice.Address.Name,
                Supplement = invoice.Address.Supplement,
                Street = invoice.Address.Street,
                Zip = invoice.Address.Zip,
                City = invoice.Address.City,
                CountryCode = invoice.Address.CountryCode
            },
            LineItems = lines,
            TotalPrice = new LexwareTotalPrice { Currency = "EUR", TotalDiscountPercentage = 0 },
            TaxConditions = new LexwareTaxConditions
            {
                TaxType = taxType,
                TaxSubType = invoice.TaxConditions?.TaxSubType,
                TaxTypeNote = invoice.TaxConditions?.TaxTypeNote
            },
            PrintLayoutId = string.IsNullOrWhiteSpace(settings.PrintLayoutId) ? null : settings.PrintLayoutId.Trim(),
            Title = Cut(LexwareDocumentTexts.Get(language, "creditNoteTitle"), LexwareOfficeDefaults.MaxTitleLength),
            Introduction = Cut(introduction, LexwareOfficeDefaults.MaxTextLength)
        };
        return (creditNote, total);
    }

    /// <summary>
    /// Builds the credit voucher for an order that was booked as a bookkeeping voucher rather than
    /// as an invoice. Amounts are gross, because the result always uses the gross tax type.
    /// </summary>
    public virtual LexwareBookkeepingVoucher BuildCreditVoucher(Order order, LexwareBookkeepingVoucher voucher,
        LexwareRefundSync refund, int sequence, decimal? remainingAmount = null)
    {
        var originalItems = voucher.VoucherItems ?? new List<LexwareVoucherItem>();
        var originalTotal = originalItems.Sum(item => item.Amount);
        var partial = refund.RefundType == LexwareRefundType.Partial || remainingAmount.HasValue;
        // Example: with no remaining amount, a partial refund of 59.504 becomes 59.50. A full
        // refund uses the sum of the original items.
        var total = remainingAmount.HasValue
            ? Round2(remainingAmount.Value)
            : partial ? Round2(refund.Amount) : originalTotal;
        var items = new List<LexwareVoucherItem>();
        var originalLines = originalItems.Where(item => item.Amount > 0).OrderByDescending(item => item.Amount).ToList();
        // A full refund, or an original with no positive items, copies every original item
        // unchanged. In that case the computed total is not used.
        if (!partial || !originalLines.Any())
        {
            items.AddRange(originalItems.Select(item => new LexwareVoucherItem
            {
                Amount = item.Amount,
                TaxAmount = item.TaxAmount,
                TaxRatePercent = item.TaxRatePercent,
                CategoryId = item.CategoryId
            }));
        }
        else
        {
            // Same split as in the credit note: proportional to the positive items, largest first,
            // with the last item taking the remainder.
            var originalSum = originalLines.Sum(item => item.Amount);
            var allocated = total;
            for (var index = 0; index < originalLines.Count; index++)
            {
                // The tax is taken out of the gross share. For example, 59.50 at 19 % gives 59.50
                // × 19 / 119 = 9.50.
                var amount = index == originalLines.Count - 1 ? allocated : Round2(total * originalLines[index].Amount / originalSum);
                allocated -= amount;
                if (amount == 0) continue;
                items.Add(new LexwareVoucherItem
                {
                    Amount = amount,
                    TaxRatePercent = originalLines[index].TaxRatePercent,
                    TaxAmount = originalLines[index].TaxRatePercent == 0 ? 0 : Round2(amount * originalLines[index].TaxRatePercent / (100 + originalLines[index].TaxRatePercent)),
                    CategoryId = originalLines[index].CategoryId
                });
            }
        }
        // Voucher and due date are both today in German time.
        var today = LexwareHttpClient.FormatDate(LexwareHttpClient.GetGermanToday());
        // The voucher number is the original number with "-R" and the sequence, at least 1; for
        // example "V-17" becomes "V-17-R2", cut to the maximum length. The collective contact is
        // used when the original used it or had no contact id. The remark is always German.
        return new LexwareBookkeepingVoucher
        {
            Type = "salescreditnote",
            VoucherNumber = CommonHelper.EnsureMaximumLength($"{voucher.VoucherNumber}-R{Math.Max(1, sequence)}", LexwareOfficeDefaults.MaxVoucherNumberLength),
            VoucherDate = today,
            DueDate = today,
            TotalGrossAmount = items.Sum(item => item.Amount),
            TotalTaxAmount = items.Sum(item => item.TaxAmount),
            TaxType = "gross",
            UseCollectiveContact = voucher.UseCollectiveContact == true || string.IsNullOrWhiteSpace(voucher.ContactId),
            ContactId = voucher.UseCollectiveContact == true ? null : voucher.ContactId,
            ContactName = voucher.ContactName,
            Remark = Cut($"{LexwareDocumentTexts.Get("de", "correctionRemark")}{voucher.VoucherNumber}{LexwareDocumentTexts.Get("de", "correctionRemarkFor")}{order.CustomOrderNumber}", 1000),
            VoucherItems = items
        };
    }
}

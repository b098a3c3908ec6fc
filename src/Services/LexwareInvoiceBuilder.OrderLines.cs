/*
 * Builds the plain document lines of an order in a fixed order: item lines, then a subtotal
 * remainder line, the subtotal discount, shipping, the payment fee, the order discount, gift cards
 * and reward points. Each taxable amount gets its rate from GetLineRate against the rates parsed
 * from the order. The first rate error or missing product stops the build, writes draft.Error and
 * returns the lines gathered so far. The caller must check draft.Error. When item sync is on for
 * invoices, item lines also get an article candidate for linking to the Lexware catalog.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Tax;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Orders;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Builds Lexware Office invoice drafts from nopCommerce orders
/// </summary>
public partial class LexwareInvoiceBuilder
{
    /// <summary>
    /// Builds the document lines of a Lexware invoice draft from a nopCommerce order
    /// </summary>
    /// <param name="decision">Resolved tax decision</param>
    /// <param name="order">Order to export</param>
    /// <param name="draft">Invoice draft that receives errors and warnings</param>
    /// <param name="settings">Plugin settings</param>
    /// <returns>Document lines</returns>
    protected async Task<List<LineDraft>> BuildOrderLinesAsync(TaxDecision decision, Order order, LexwareInvoiceDraft draft, LexwareOfficeSettings settings)
    {
        string language = draft.Language;
        string serviceUnitName = LexwareDocumentTexts.Get(language, "3");
        // A configured unit name wins. Otherwise German documents use "Stück" and all others use
        // "PIECE".
        string unitName = string.IsNullOrWhiteSpace(settings.UnitName) ? LexwareDocumentTexts.IsGerman(language) ? "Stück" : "PIECE" : settings.UnitName.Trim();
        // Only the rates of the order's tax summary are kept as candidates for GetLineRate. A null
        // parse result gives an empty list.
        List<decimal> orderRates = _orderService.ParseTaxRates(order, order.TaxRates)?.Keys.ToList() ?? [];
        List<LineDraft> lines = [];

        // A VAT-free tax type with a tax total that rounds to something other than zero is a
        // conflict and stops the build.
        if (decision.IsVatFree && Round2(order.OrderTax) != 0m)
        {
            draft.Error = $"The order contains tax amounts ({order.OrderTax}) although the {decision.TaxType} tax type was resolved.";
            draft.FailedStep = LexwareLogType.Tax;
            draft.Retryable = false;
            return lines;
        }

        decimal lineTotalExclTax = 0m;
        decimal lineTotalInclTax = 0m;
        // The item totals are added up so that the subtotal remainder can be found after the loop.
        foreach (OrderItem orderItem in await _orderService.GetOrderItemsAsync(order.Id))
        {
            Product product = await _productService.GetProductByIdAsync(orderItem.ProductId);
            if (product == null)
            {
                draft.Error = $"Order item {orderItem.Id} references product {orderItem.ProductId}, which no longer exists.";
                draft.FailedStep = LexwareLogType.Item;
                draft.Retryable = false;
                return lines;
            }
            lineTotalExclTax += orderItem.PriceExclTax;
            lineTotalInclTax += orderItem.PriceInclTax;
            (decimal rate, string rateError) = GetLineRate(orderItem.PriceExclTax, orderItem.PriceInclTax, orderRates, decision);
            if (!string.IsNullOrEmpty(rateError))
            {
                draft.Error = $"{product.Name}: {rateError}";
                draft.FailedStep = LexwareLogType.Tax;
                draft.Sku = product.Sku;
                return lines;
            }
            string localizedName = await _localizationService.GetLocalizedAsync(product, pr => pr.Name, order.CustomerLanguageId);
            string sku = await _productService.FormatSkuAsync(product, orderItem.AttributesXml);
            string plainText = ToPlainText(orderItem.AttributeDescription);
            // The description joins the attribute text and the labelled SKU with "; ", leaving out
            // blank parts. An item with neither part gets an empty description.
            string description = string.Join("; ", new List<string?>() {plainText, string.IsNullOrWhiteSpace(sku)
                    ? null
                    : $"{LexwareDocumentTexts.Get(language, "25")}: {sku.Trim()}"}.Where(part => !string.IsNullOrWhiteSpace(part)));
            LineDraft lineDraft = new LineDraft();
            lineDraft.Name = string.IsNullOrWhiteSpace(localizedName) ? product.Name : localizedName;
            lineDraft.Description = description;
            // A quantity of 0 or less is sent as 1, while the amounts stay as the item's line
            // totals.
            lineDraft.Quantity = orderItem.Quantity > 0 ? orderItem.Quantity : 1;
            lineDraft.UnitName = unitName;
            lineDraft.AmountExclTax = orderItem.PriceExclTax;
            lineDraft.AmountInclTax = orderItem.PriceInclTax;
            lineDraft.Rate = rate;
            lineDraft.IsGoods = true;
            lines.Add(lineDraft);
            // Candidates are only made for invoices with item sync on. A blank article number only
            // adds a warning and leaves the line without a candidate.
            if (settings.ItemSyncMode != ItemSyncMode.Disabled && settings.DocumentType == DocumentType.Invoice)
            {
                string? orderArticleNumber = await GetArticleNumberAsync(settings, product, orderItem.AttributesXml);
                if (string.IsNullOrWhiteSpace(orderArticleNumber))
                {
                    draft.Warnings.Add(
                        $"Product \"{product.Name}\" has no value for the product key {settings.ProductKey}, so a Lexware catalog item cannot be linked.");
                }
                else
                {
                    string gtin = await _productService.FormatGtinAsync(product, orderItem.AttributesXml);
                    // A GTIN is kept only when it is all digits and 8, 12, 13 or 14 long;
                    // "12345678" stays, "AB-123" becomes null. The tax rate is the GermanTaxRates
                    // entry nearest to the line rate, and on a tie the first in list order wins.
                    lineDraft.Candidate = new LexwareArticleCandidate()
                    {
                        ArticleNumber = orderArticleNumber,
                        Title = CommonHelper.EnsureMaximumLength(lineDraft.Name, 255),
                        Description = Cut(ToPlainText(product.ShortDescription), 2000),
                        Gtin = string.IsNullOrWhiteSpace(gtin)
                            ? null
                            : !gtin.Trim().All(char.IsDigit) || !new[] { 8, 12, 13, 14 }.Contains(gtin.Trim().Length)
                                ? null
                                : gtin.Trim(),
                        Type = product.IsShipEnabled ? "PHYSICAL" : "NON_PHYSICAL",
                        NetPrice = Round4(orderItem.UnitPriceExclTax),
                        GrossPrice = Round4(orderItem.UnitPriceInclTax),
                        TaxRate = LexwareOfficeDefaults.GermanTaxRates.OrderBy(taxRate => Math.Abs(taxRate - rate)).First()
                    };
                }
            }
        }
        // What the subtotal holds beyond the item lines is booked as one extra line, described by
        // the checkout attribute text.
        decimal remainderExclTax = order.OrderSubtotalExclTax - lineTotalExclTax;
        decimal remainderInclTax = order.OrderSubtotalInclTax - lineTotalInclTax;
        // Rounding differences between the line totals and the subtotal below 0.01 must not add a zero line to the document
        if (Round2(remainderExclTax) != 0m || Round2(remainderInclTax) != 0m)
        {
            (decimal remainderRate, string remainderError) = GetLineRate(remainderExclTax, remainderInclTax, orderRates, decision);
            if (!string.IsNullOrEmpty(remainderError))
            {
                draft.Error = $"{LexwareDocumentTexts.Get(language, "7")}: {remainderError}";
                draft.FailedStep = LexwareLogType.Tax;
                return lines;
            }
            string checkoutAttributes = ToPlainText(order.CheckoutAttributeDescription);
            lines.Add(new LineDraft()
            {
                Name = LexwareDocumentTexts.Get(language, "7"), Description = checkoutAttributes,
                UnitName = serviceUnitName,
                AmountExclTax = remainderExclTax, AmountInclTax = remainderInclTax, Rate = remainderRate, IsGoods = true
            });
        }
        // AddSplitDiscount handles the subtotal discount from its net and gross values as given.
        if (Round2(order.OrderSubTotalDiscountExclTax) != 0m ||
            Round2(order.OrderSubTotalDiscountInclTax) != 0m)
        {
            AddSplitDiscount(lines, LexwareDocumentTexts.Get(language, "22"), language,
                order.OrderSubTotalDiscountExclTax, order.OrderSubTotalDiscountInclTax, serviceUnitName);
        }
        // Unlike the subtotal checks, shipping and the payment fee are compared unrounded, so even
        // a sub-cent amount adds a line.
        if (order.OrderShippingExclTax != 0m || order.OrderShippingInclTax != 0m)
        {
            (decimal shippingRate, string shippingError) =
                GetLineRate(order.OrderShippingExclTax, order.OrderShippingInclTax, orderRates, decision);
            if (!string.IsNullOrEmpty(shippingError))
            {
                draft.Error = $"{LexwareDocumentTexts.Get(language, "32")}: {shippingError}";
                draft.FailedStep = LexwareLogType.Tax;
                return lines;
            }
            string shippingName = LexwareDocumentTexts.Get(language, "32");
            lines.Add(new LineDraft()
            {
                Name = string.IsNullOrWhiteSpace(order.ShippingMethod)
                    ? shippingName
                    : $"{shippingName}: {order.ShippingMethod}",
                UnitName = serviceUnitName,
                AmountExclTax = order.OrderShippingExclTax,
                AmountInclTax = order.OrderShippingInclTax, Rate = shippingRate
            });
        }
        if (order.PaymentMethodAdditionalFeeExclTax != 0m || order.PaymentMethodAdditionalFeeInclTax != 0m)
        {
            (decimal paymentFeeRate, string paymentFeeError) = GetLineRate(order.PaymentMethodAdditionalFeeExclTax,
                order.PaymentMethodAdditionalFeeInclTax, orderRates, decision);
            if (!string.IsNullOrEmpty(paymentFeeError))
            {
                draft.Error = $"{LexwareDocumentTexts.Get(language, "27")}: {paymentFeeError}";
                draft.FailedStep = LexwareLogType.Tax;
                return lines;
            }
            string paymentMethodName = await GetPaymentMethodNameAsync(order);
            string paymentFeeName = LexwareDocumentTexts.Get(language, "27");
            lines.Add(new LineDraft()
            {
                Name = string.IsNullOrWhiteSpace(paymentMethodName)
                    ? paymentFeeName
                    : $"{paymentFeeName}: {paymentMethodName}",
                UnitName = serviceUnitName,
                AmountExclTax = order.PaymentMethodAdditionalFeeExclTax,
                AmountInclTax = order.PaymentMethodAdditionalFeeInclTax, Rate = paymentFeeRate
            });
        }
        // Only lines marked IsGoods count as the discount base: the item lines and the subtotal
        // remainder line. Shipping and fees do not count.
        if (Round2(order.OrderDiscount) != 0m)
        {
            List<IGrouping<decimal, LineDraft>> rateGroups =
                lines.Where(line => line.IsGoods).GroupBy(line => line.Rate).ToList();
            // A single goods rate allows the exact reverse calculation; mixed rates are
            // split proportionally by gross amount, each share reversed by its rate.
            decimal discountExclTax = order.OrderDiscount;
            // Example: a discount of 11.90 on goods all at 19 % gives 11.90 × 100 / 119 = 10.00
            // net.
            if (rateGroups.Count == 1)
            {
                discountExclTax = Round2(order.OrderDiscount * 100m / (100m + rateGroups[0].Key));
            }
            else if (rateGroups.Count > 1)
            {
                decimal totalBase = rateGroups.Sum(group => group.Sum(line => line.AmountInclTax));
                // With no positive gross base, the net value stays equal to the gross discount.
                // With no goods lines at all, it was already set that way above.
                discountExclTax = totalBase <= 0m
                    ? order.OrderDiscount
                    : Round2(
                        rateGroups.Sum(delegate(IGrouping<decimal, LineDraft> group)
                        {
                            decimal groupTotal = group.Sum(line => line.AmountInclTax);
                            // Example: a discount of 10 over 119.00 at 19 % and 107.00 at 7 %
                            // gives each group 1000 / 226 = 4.42, so 8.84 net in total. Groups
                            // with no positive total add nothing.
                            return groupTotal <= 0m
                                ? 0m
                                : Round2(order.OrderDiscount * groupTotal / totalBase * 100m / (100m + group.Key));
                        }));
            }
            // VAT-free documents pass the gross discount as the net value too.
            AddSplitDiscount(lines, LexwareDocumentTexts.Get(language, "15"), language,
                decision.IsVatFree ? order.OrderDiscount : discountExclTax, order.OrderDiscount, serviceUnitName);
        }
        foreach (GiftCardUsageHistory usageHistoryEntry in await _giftCardService.GetGiftCardUsageHistoryAsync(order))
        {
            // Every gift card use with a nonzero amount adds its own line, named with the coupon
            // code when the card is still found.
            if (usageHistoryEntry.UsedValue != 0m)
            {
                GiftCard usedGiftCard = await _giftCardService.GetGiftCardByIdAsync(usageHistoryEntry.GiftCardId);
                string giftCardName = LexwareDocumentTexts.Get(language, "12");
                // Gift card vouchers are not a supply, so the credit is posted on a tax-free rate instead of being
                // netted against the goods lines.
                lines.Add(new LineDraft()
                {
                    Name = string.IsNullOrWhiteSpace(usedGiftCard?.GiftCardCouponCode)
                        ? giftCardName
                        : $"{giftCardName}: {usedGiftCard.GiftCardCouponCode}",
                    UnitName = serviceUnitName,
                    AmountExclTax = -usageHistoryEntry.UsedValue,
                    AmountInclTax = -usageHistoryEntry.UsedValue, Rate = 0m
                });
            }
        }
        // Redeemed reward points give one negative line at rate 0. The name shows the point count
        // as a positive number.
        if (order.RedeemedRewardPointsEntryId.HasValue)
        {
            RewardPointsHistory? history =
                await _rewardPointService.GetRewardPointsHistoryEntryByIdAsync(order.RedeemedRewardPointsEntryId.Value);
            if (history != null && history.UsedAmount != 0m)
            {
                lines.Add(new LineDraft()
                {
                    Name =
                        $"{LexwareDocumentTexts.Get(language, "28")} ({Math.Abs(history.Points)})",
                    UnitName = serviceUnitName,
                    AmountExclTax = -history.UsedAmount,
                    AmountInclTax = -history.UsedAmount, Rate = 0m
                });
            }
        }
        return lines;
    }
}

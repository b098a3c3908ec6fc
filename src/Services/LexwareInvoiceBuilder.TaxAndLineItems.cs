using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Tax;
using Nop.Services.Common;
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Builds the voucher payload of a nopCommerce order for Lexware Office
/// </summary>
public partial class LexwareInvoiceBuilder
{
    #region Methods

    /// <summary>
    /// Decides which tax type, destination country, rates and posting category an order has to be booked with.
    /// 
    /// Applies the configured mapping rules first, then the plugin settings, the charged tax of the order and the
    /// destination country of the order together with the VAT number of the customer.
    /// </summary>
    /// <param name="order">Order to evaluate</param>
    /// <param name="settings">Plugin settings</param>
    /// <param name="classifications">Classification per destination country code ("Domestic", "EuOss", "EuB2BReverseCharge" or "Other")</param>
    /// <returns>Resolved tax decision</returns>
    public virtual async Task<TaxDecision> DecideTaxAsync(Order order, LexwareOfficeSettings settings,
        IDictionary<string, string> classifications)
    {
        var taxAddress = await GetTaxAddressAsync(order);
        var countryCode = await GetCountryCodeAsync(taxAddress) ?? string.Empty;

        var decision = new TaxDecision
        {
            CountryCode = countryCode,
            Classification = ClassifyCountry(countryCode, classifications),
            IsBusiness = !string.IsNullOrWhiteSpace(order.VatNumber)
        };

        //whether the order carries any tax
        var taxCharged = Round2(order.OrderTax) != decimal.Zero;
        var goods = settings.SalesType == SalesType.Goods;

        //the domestic tax type follows the tax mode, otherwise the tax display type of the customer
        var gross = settings.TaxMode switch
        {
            TaxMode.Net => false,
            TaxMode.Gross => true,
            _ => order.CustomerTaxDisplayType == TaxDisplayType.IncludingTax
        };
        var domesticType = gross ? "gross" : "net";

        //a configured mapping rule has the highest priority
        var mapping = await _taxMappingService.ResolveAsync(order.StoreId, taxAddress?.CountryId ?? 0, decision.IsBusiness);
        decision.TaxTypeNote = string.IsNullOrWhiteSpace(mapping?.TaxTypeNote) ? null : mapping.TaxTypeNote.Trim();
        decision.PostingCategoryId = string.IsNullOrWhiteSpace(mapping?.PostingCategoryId) ? null : mapping.PostingCategoryId.Trim();
        if (!string.IsNullOrWhiteSpace(mapping?.TaxType))
        {
            //a mapping set to "net"/"gross" books the domestic tax type of the tax mode
            decision.TaxType = IsNetOrGross(mapping.TaxType) ? domesticType : mapping.TaxType.Trim();
        }
        else if (settings.SmallBusiness || string.Equals(settings.ProfileTaxType, "vatfree", StringComparison.InvariantCultureIgnoreCase))
        {
            decision.TaxType = "vatfree";
        }
        else if (!taxCharged && decision.Classification == "EuOss" && decision.IsBusiness)
        {
            //an order without tax towards a business in an EU-OSS country
            decision.TaxType = goods ? "intraCommunitySupplyWithVAT" : "taxFreeThirdPartyCountryService";
        }
        else if (!taxCharged && decision.Classification == "EuB2BReverseCharge")
        {
            decision.TaxType = goods ? "intraCommunitySupply" : "taxFreeIntraCommunitySupply";
        }
        else
        {
            //otherwise the domestic tax type applies
            decision.TaxType = domesticType;
        }

        //a taxed sale to a private customer in an EU-OSS country may be booked as a distance sale
        if (IsNetOrGross(decision.TaxType) && taxCharged && decision.Classification == "EuOss" && !decision.IsBusiness)
        {
            var subType = mapping?.TaxSubType?.Trim();
            if (string.Equals(subType, "NONE", StringComparison.InvariantCultureIgnoreCase))
            {
                subType = null;
            }
            else if (string.IsNullOrWhiteSpace(subType) && settings.UseDistanceSales
                && !string.IsNullOrWhiteSpace(settings.DistanceSalesPrinciple))
            {
                subType = goods ? "intraCommunityDistanceSaleOfGoods" : "intraCommunityDistanceSaleOfOtherGoodsAndServices";
            }

            decision.TaxSubType = string.IsNullOrWhiteSpace(subType) ? null : subType;
            decision.DestinationRates = decision.TaxSubType != null
                && string.Equals(settings.DistanceSalesPrinciple, "originPlus", StringComparison.InvariantCultureIgnoreCase);
        }

        if (string.IsNullOrWhiteSpace(decision.PostingCategoryId))
        {
            var defaultCategoryId = string.IsNullOrWhiteSpace(settings.PostingCategoryId)
                ? (goods ? "00000000-0000-0000-0000-000000000001" : "00000000-0000-0000-0000-000000000002")
                : settings.PostingCategoryId.Trim();

            decision.PostingCategoryId = decision.TaxType switch
            {
                "vatfree" => settings.SmallBusiness ? "00000000-0000-0000-0000-000000000003" : defaultCategoryId,
                "intraCommunitySupplyWithVAT" => "00000000-0000-0000-0000-000000000004",
                "taxFreeThirdPartyCountryService" => "00000000-0000-0000-0000-000000000005",
                "TAX_TYPE_PLACEHOLDER" => "00000000-0000-0000-0000-000000000006",
                "intraCommunitySupply" => "00000000-0000-0000-0000-000000000007",
                "taxFreeIntraCommunitySupply" => "00000000-0000-0000-0000-000000000008",
                _ => decision.TaxSubType == null
                    ? defaultCategoryId
                    : decision.DestinationRates
                        ? (goods ? "00000000-0000-0000-0000-000000000009" : "00000000-0000-0000-0000-000000000010")
                        : (goods ? "00000000-0000-0000-0000-000000000011" : "00000000-0000-0000-0000-000000000012")
            };
        }

        return decision;
    }

    /// <summary>
    /// Adds a discount line per tax rate, the negative amounts are attributed to the positive lines in a reverse waterfall
    /// </summary>
    /// <param name="lines">Line drafts to adjust</param>
    /// <param name="name">Line name</param>
    /// <param name="language">Voucher language</param>
    /// <param name="discountExclTax">Total discount excluding tax</param>
    /// <param name="discountInclTax">Total discount including tax</param>
    /// <param name="unitName">Unit</param>
    protected static void AddSplitDiscount(List<LineDraft> lines, string name, string? language,
        decimal discountExclTax, decimal discountInclTax, string unitName)
    {
        var groups = lines.Where(line => line.IsGoods)
            .GroupBy(line => line.Rate)
            .Select(group => (Rate: group.Key, Total: group.Sum(line => line.AmountInclTax)))
            .Where(group => group.Total > decimal.Zero)
            .OrderByDescending(group => group.Total)
            .ToList();

        var basis = groups.Sum(group => group.Total);
        if (groups.Count == 0 || basis <= decimal.Zero || groups.Count == 1)
        {
            lines.Add(new LineDraft
            {
                Name = name,
                UnitName = unitName,
                AmountExclTax = -discountExclTax,
                AmountInclTax = -discountInclTax,
                Rate = groups.FirstOrDefault().Rate
            });
            return;
        }

        var remaining = discountInclTax;
        for (var i = 0; i < groups.Count; i++)
        {
            var last = i == groups.Count - 1;
            var share = groups[i].Total / basis;
            var incl = last ? remaining : Round2(discountInclTax * share);
            var excl = Round2(incl * 100 / (100 + groups[i].Rate));
            remaining -= incl;

            lines.Add(new LineDraft
            {
                Name = name + " " + LexwareDocumentTexts.FormatRate(language, groups[i].Rate),
                UnitName = unitName,
                AmountExclTax = -excl,
                AmountInclTax = -incl,
                Rate = groups[i].Rate
            });
        }
    }

    /// <summary>
    /// Gets the message for a voucher total that differs from the order total
    /// </summary>
    /// <param name="orderTotal">Order total</param>
    /// <param name="difference">Difference to the voucher total</param>
    /// <returns>Error message</returns>
    protected static string GetDifferenceError(decimal orderTotal, decimal difference)
    {
        return $"{orderTotal}{difference}{1.00m}";
    }

    /// <summary>
    /// Calculates the invoice total the way the portal does, per tax rate
    /// </summary>
    /// <param name="lines">Line items</param>
    /// <param name="decision">Tax decision</param>
    /// <returns>Invoice total</returns>
    protected static decimal SimulateInvoiceTotal(IEnumerable<LexwareLineItem> lines, TaxDecision decision)
    {
        var total = decimal.Zero;
        foreach (var group in lines.Where(line => line.UnitPrice != null)
            .GroupBy(line => line.UnitPrice.TaxRatePercentage ?? decimal.Zero))
        {
            if (decision.IsGross)
            {
                total += group.Sum(line => Round2((line.UnitPrice.GrossAmount ?? decimal.Zero) * (line.Quantity ?? decimal.One)));
            }
            else
            {
                var net = group.Sum(line => Round2((line.UnitPrice.NetAmount ?? decimal.Zero) * (line.Quantity ?? decimal.One)));
                total += net + (decision.IsVatFree ? decimal.Zero : Round2(net * group.Key / 100));
            }
        }

        return total;
    }

    /// <summary>
    /// Converts a prepared line into the line item of the portal request
    /// </summary>
    /// <param name="line">Draft line</param>
    /// <param name="decision">Tax decision</param>
    /// <returns>Line item</returns>
    /// <remarks>
    /// A line without a positive quantity is booked once.
    /// </remarks>
    protected static LexwareLineItem ToLineItem(LineDraft line, TaxDecision decision)
    {
        var quantity = line.Quantity <= decimal.Zero ? 1 : line.Quantity;

        var unitAmount = Round4((decision.IsGross ? line.AmountInclTax : line.AmountExclTax) / quantity);

        return new LexwareLineItem
        {
            Type = "custom",
            Name = CommonHelper.EnsureMaximumLength(EscapeFormatting(string.IsNullOrWhiteSpace(line.Name) ? "-" : line.Name.Trim()), LexwareOfficeDefaults.MaxLineNameLength),
            Description = Cut(EscapeFormatting(line.Description), LexwareOfficeDefaults.MaxLineDescriptionLength),
            Quantity = quantity,
            UnitName = line.UnitName,
            UnitPrice = new LexwareUnitPrice
            {
                Currency = "EUR",
                NetAmount = decision.IsGross ? null : unitAmount,
                GrossAmount = decision.IsGross ? unitAmount : null,
                TaxRatePercentage = decision.IsVatFree ? decimal.Zero : line.Rate
            }
        };
    }

    /// <summary>
    /// Prepares the billing address for the voucher, and the billing name
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="settings">Plugin settings</param>
    /// <returns>Voucher address, and the billing name</returns>
    protected virtual async Task<(LexwareVoucherAddress? Address, string? BillingName)> PrepareAddressAsync(Order order,
        LexwareOfficeSettings settings)
    {
        var address = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
        if (address == null)
        {
            return (null, null);
        }

        var fullName = (address.FirstName + " " + address.LastName).Trim();
        var name = !string.IsNullOrWhiteSpace(address.Company) ? address.Company.Trim() : fullName;
        if (string.IsNullOrWhiteSpace(name))
        {
            name = address.Email;
        }

        var supplement = !string.IsNullOrWhiteSpace(address.Company) && !string.IsNullOrWhiteSpace(fullName)
            ? string.Join(" ", new[] { fullName, address.Address2 }.Where(part => !string.IsNullOrWhiteSpace(part)))
            : address.Address2;

        return (new LexwareVoucherAddress
        {
            Name = Cut(name, 255),
            Supplement = Cut(supplement, 255),
            Street = Cut(address.Address1, 255),
            Zip = Cut(address.ZipPostalCode, 50),
            City = Cut(address.City, 255),
            CountryCode = await GetCountryCodeAsync(address) ?? "XX"
        }, name);
    }

    #endregion
}

/*
 * Turns an order's line drafts and tax decision into a Lexware bookkeeping voucher, and prepares
 * the matching customer contact without any HTTP call. BuildVoucher groups lines into one voucher
 * item per tax rate, checks their sum against draft.ExpectedTotal, moves a small difference into a
 * 0 percent item, derives each item's tax and fills draft.Voucher. Errors are written onto the
 * draft, which is then returned early without a voucher. The draft object is shared:
 * ExpectedTotal, RecipientName and OrderMarker are read, then Error, Warnings, Voucher and
 * OrderMarker are written. PrepareContactAsync builds either a company contact or a private person
 * from the billing and shipping addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Tax;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services
{
    /// <summary>
    /// Builds an editable Lexware invoice draft from a nopCommerce order.
    /// </summary>
    public partial class LexwareInvoiceBuilder
    {
        #region Methods

        /// <summary>
        /// Builds the Lexware voucher from converted draft lines.
        /// </summary>
        protected virtual LexwareInvoiceDraft BuildVoucher(Order order, LexwareOfficeSettings settings,
            TaxDecision decision, List<LineDraft> lines, LexwareInvoiceDraft draft, DateTime documentDate,
            DateTime shippingDate, Store? store)
        {
            // Lexware wants one item per tax rate.
            List<LexwareVoucherItem> voucherItems = [.. lines
                .GroupBy(line => decision.IsVatFree ? decimal.Zero : line.Rate)
                .Select(group => new LexwareVoucherItem
                {
                    Amount = Round2(group.Sum(line => decision.IsVatFree
                        ? line.AmountExclTax
                        : line.AmountInclTax)),
                    TaxRatePercent = group.Key,
                    CategoryId = decision.PostingCategoryId
                })];

            // Fold the accepted rounding difference into a 0 percent item.
            decimal difference = draft.ExpectedTotal -
                voucherItems.Sum(item => item.Amount);
            // A difference larger than MaxAdjustment stops the build as a non-retryable tax
            // failure. For example, an expected total of 119.00 against items summing to 118.99
            // gives a difference of 0.01.
            if (Math.Abs(difference) > LexwareOfficeDefaults.MaxAdjustment)
            {
                draft.Error = GetDifferenceError(draft.ExpectedTotal, difference);
                draft.FailedStep = LexwareLogType.Tax;
                draft.Retryable = false;
                return draft;
            }
            // A smaller non-zero difference is booked so the voucher matches the order total. A
            // warning is added only when it also exceeds RoundingTolerance.
            if (difference != decimal.Zero)
            {
                if (Math.Abs(difference) > LexwareOfficeDefaults.RoundingTolerance)
                    draft.Warnings.Add(global::b.a("", 59568) +
                        draft.ExpectedTotal.ToString(global::b.a("", 59112)) + global::b.a("", 63623) +
                        difference.ToString(global::b.a("", 59112)) + global::b.a("", 61834) +
                        global::b.a("", 63262));
                // An existing 0 percent item absorbs the difference. Otherwise a new one is added
                // with the same posting category, so no taxed item's amount is changed.
                LexwareVoucherItem? zeroItem = voucherItems.FirstOrDefault(item =>
                    item.TaxRatePercent == decimal.Zero);
                if (zeroItem != null) zeroItem.Amount += difference;
                else voucherItems.Add(new LexwareVoucherItem
                {
                    Amount = difference,
                    TaxRatePercent = decimal.Zero,
                    CategoryId = decision.PostingCategoryId
                });
            }

            // Dropping zero amounts here also removes a 0 percent item that the difference
            // cancelled out, before tax is computed and before the empty check.
            voucherItems = [.. voucherItems.Where(item => item.Amount != decimal.Zero)];
            // Amounts are gross, so tax is taken out as Amount × rate / (100 + rate). For example,
            // 119.00 at 19 gives 19.00. For a vat-free decision every item has rate 0, so its tax
            // is 0.
            foreach (LexwareVoucherItem item in voucherItems)
                item.TaxAmount = item.TaxRatePercent == decimal.Zero
                    ? decimal.Zero
                    : Round2(item.Amount * item.TaxRatePercent /
                        (100 + item.TaxRatePercent));

            // No items remain, for example when all lines net to zero. The draft fails as
            // non-retryable, and FailedStep keeps its earlier value.
            if (!voucherItems.Any())
            {
                draft.Error = global::b.a("", 63260);
                draft.Retryable = false;
                return draft;
            }

            // The voucher number is the trimmed prefix plus the custom order number, or the order
            // Id when that is null, cut to MaxVoucherNumberLength. For example, "WS-" and "1042"
            // give "WS-1042".
            string prefix = settings.VoucherNumberPrefix?.Trim() ?? string.Empty;
            string documentNumber = order.CustomOrderNumber ?? order.Id.ToString();
            string voucherNumber = CommonHelper.EnsureMaximumLength(prefix + documentNumber, LexwareOfficeDefaults.MaxVoucherNumberLength);
            // A paid order is due on the document date. Otherwise the payment term is added, with
            // negative term days treated as 0.
            DateTime dueDate = IsPaid(order)
                ? documentDate
                : documentDate.AddDays(Math.Max(0, settings.PaymentTermDays));

            // The totals are summed from the final items, so they include any folded difference
            // and match the per-item tax.
            draft.Voucher = new LexwareBookkeepingVoucher
            {
                Type = global::b.a("", 61674),
                VoucherNumber = voucherNumber,
                VoucherDate = LexwareHttpClient.FormatDate(documentDate),
                ShippingDate = LexwareHttpClient.FormatDate(shippingDate),
                DueDate = LexwareHttpClient.FormatDate(dueDate),
                TotalGrossAmount = voucherItems.Sum(item => item.Amount),
                TotalTaxAmount = voucherItems.Sum(item => item.TaxAmount),
                TaxType = global::b.a("", 61313),
                UseCollectiveContact = true,
                ContactName = Cut(draft.RecipientName, 255),
                Remark = Cut(draft.OrderMarker +
                    global::b.a("", 58284) + draft.RecipientName +
                    (store == null ? string.Empty : global::b.a("", 58284) + store.Name), 1000),
                VoucherItems = voucherItems
            };
            // The Remark above still uses the old OrderMarker. Only after that is it replaced by
            // the voucher number, so these two steps must stay in this order.
            draft.OrderMarker = voucherNumber;
            return draft;
        }

        /// <summary>
        /// Prepares customer payload without touching HTTP.
        /// </summary>
        public virtual async Task<(LexwareContact Contact, string? Email)> PrepareContactAsync(
            Order order, LexwareOfficeSettings settings, LexwareInvoiceDraft draft)
        {
            Address? billingAddress = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
            Address? shippingAddress = order.ShippingAddressId == null
                ? null
                : await _addressService.GetAddressByIdAsync(order.ShippingAddressId.Value);

            // The billing address email is preferred. The customer account email is loaded only
            // when that one is blank.
            string? email = billingAddress?.Email?.Trim();
            if (string.IsNullOrWhiteSpace(email))
            {
                Customer? customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
                email = customer?.Email?.Trim();
            }

            string? firstName = Cut(billingAddress?.FirstName, 255);
            string? lastName = Cut(billingAddress?.LastName, 255);
            // When there is no last name, the first name moves into the last name, falling back to
            // the email and then a fixed text, and the first name is cleared.
            if (string.IsNullOrWhiteSpace(lastName))
            {
                lastName = firstName ?? Cut(email, 255) ?? global::b.a("", 58397);
                firstName = null;
            }

            LexwareContactAddress? billing = await ToLexwareAddressAsync(billingAddress);
            // A shipping address is sent only when it is a different address record from billing.
            // Otherwise Shipping stays null.
            LexwareContactAddress? shipping = shippingAddress != null &&
                shippingAddress.Id != billingAddress?.Id
                ? await ToLexwareAddressAsync(shippingAddress)
                : null;

            string? phone = Cut(billingAddress?.PhoneNumber, 30);
            string? company = !string.IsNullOrWhiteSpace(billingAddress?.Company)
                ? billingAddress.Company.Trim()
                : null;
            // A company contact is forced when the draft needs a company or tax-free contact.
            // Otherwise it is used only when the settings allow it and the billing address has a
            // company.
            bool companyContact = draft.RequiresCompanyContact || draft.RequiresTaxFreeContact ||
                (settings.UseCompanyAsContact && company != null);
            var contact = new LexwareContact
            {
                Version = 0,
                Roles = new LexwareContactRoles { Customer = new LexwareContactRole() },
                Addresses = new LexwareContactAddresses
                {
                    Billing = billing == null ? null : [billing],
                    Shipping = shipping == null ? null : [shipping]
                },
                Note = Cut(global::b.a("", 58697) + order.CustomerId, 1000)
            };

            if (companyContact)
            {
                // Without a company, the name is built from first and last name. The VAT number
                // has a fixed text removed and is cut to 50 characters. AllowTaxFreeInvoices is
                // set to true only for tax-free contacts and is otherwise null.
                contact.Company = new LexwareContactCompany
                {
                    Name = Cut(company ?? (firstName + global::b.a("", 58240) + lastName).Trim(), 255),
                    VatRegistrationId = string.IsNullOrWhiteSpace(order.VatNumber)
                        ? null
                        : Cut(order.VatNumber.Replace(global::b.a("", 58240), string.Empty), 50),
                    AllowTaxFreeInvoices = draft.RequiresTaxFreeContact ? true : null,
                    ContactPersons =
                    [
                        new LexwareContactPerson
                        {
                            FirstName = firstName,
                            LastName = lastName,
                            Primary = true,
                            EmailAddress = Cut(email, 255),
                            PhoneNumber = phone
                        }
                    ]
                };
                // Company contacts list email and phone under Business, while the person branch
                // below uses Private. Blank values leave the collections null.
                contact.EmailAddresses = string.IsNullOrWhiteSpace(email)
                    ? null
                    : new LexwareContactEmails { Business = [email] };
                contact.PhoneNumbers = string.IsNullOrWhiteSpace(phone)
                    ? null
                    : new LexwareContactPhones { Business = [phone] };
            }
            else
            {
                contact.Person = new LexwareContactPerson
                {
                    FirstName = firstName,
                    LastName = lastName
                };
                contact.EmailAddresses = string.IsNullOrWhiteSpace(email)
                    ? null
                    : new LexwareContactEmails { Private = [email] };
                contact.PhoneNumbers = string.IsNullOrWhiteSpace(phone)
                    ? null
                    : new LexwareContactPhones { Private = [phone] };
            }

            // The email is returned separately because the contact may not carry it directly, for
            // example a person without email collections.
            return (contact, email);
        }
        #endregion
    }
}

/*
 * Finds or creates the Lexware contact that an order's invoice will be addressed to. The contact
 * kind comes from the draft flags and from whether the prepared contact has a company. When the
 * order has an email, a cache entry keyed by kind and email (plus VAT id for VAT contacts) is
 * checked first, then Lexware is searched by email, and otherwise a contact is created. The
 * returned outcome holds either the contact id or the error details, a stop flag for connection
 * problems, and a retry time.
 */
using System.Security.Cryptography;
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Infrastructure.Cache;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Http.Extensions;
using Nop.Services.Directory;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Lexware Office service implementation
/// </summary>
public partial class LexwareOfficeService : ILexwareOfficeService
{
    #region Methods

    /// <summary>
    /// Resolve the Lexware contact (reusing the cached contact when possible)
    /// for a prepared invoice draft.
    /// </summary>
    /// <param name="order">Nop order</param>
    /// <param name="settings">Settings</param>
    /// <param name="draft">Prepared invoice draft</param>
    /// <param name="connection">Lexware connection</param>
    /// <returns>Outcome with the Lexware contact id, or an error</returns>
    protected async Task<ContactOutcome> ResolveContactAsync(Order order, LexwareOfficeSettings settings, LexwareInvoiceDraft draft, LexwareConnection connection)
    {
        var (prepared, email) = await _invoiceBuilder.PrepareContactAsync(order, settings, draft);
        // A required company contact outranks a required tax-free contact. Only when neither flag
        // is set does the presence of a company decide between company and private.
        var kind = draft.RequiresCompanyContact
            ? VatIdContact
            : draft.RequiresTaxFreeContact
                ? TaxFreeContact
                : prepared.Company != null ? CompanyContact : PrivateContact;

        var outcome = new ContactOutcome();
        var vatId = NormalizeKey(prepared.Company?.VatRegistrationId);
        // Stays null when there is no email, so a contact created without an email is never
        // cached.
        CacheKey cacheKey = null;

        if (!string.IsNullOrWhiteSpace(email))
        {
            outcome.CacheKey = kind == VatIdContact
                ? $"vat-{vatId}-{email.ToLowerInvariant()}"
                : $"{kind}-{email.ToLowerInvariant()}";
            cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(
                LexwareCacheKeys.ContactIdCacheKey, GetKeyHash(connection.ApiKey), outcome.CacheKey);
            var cachedId = await _staticCacheManager.GetAsync<string>(cacheKey, (string)null);
            if (!string.IsNullOrEmpty(cachedId))
            {
                outcome.ContactId = cachedId;
                return outcome;
            }

            // Emails shorter than three characters skip the search and go straight to creation,
            // although the cache key is still set.
            if (email.Length >= 3)
            {
                var found = await _lexwareHttpClient.FindContactsByEmailAsync(connection, email);

                // A failed search returns at once, so no contact is created while the lookup
                // itself is failing.
                if (!found.IsSuccess)
                {
                    outcome.Error = found.Error;
                    outcome.Details = found.FormatDetails();
                    outcome.StopRun = found.IsConnectionProblem;
                    outcome.RetryAtUtc = found.RetryAtUtc;
                    return outcome;
                }

                // Only customer contacts carrying the plugin tag qualify. Ordering by 0/1 puts
                // active contacts before archived ones, so an archived match is used only when no
                // active one exists.
                var existing = found.Data?.Content?
                    .Where(contact => contact.Roles?.Customer?.Tags?.Contains(Tag) == true)
                    .OrderBy(contact => contact.Archived == true ? 1 : 0)
                    .FirstOrDefault();

                if (existing != null)
                {
                    outcome.ContactId = existing.Id;
                    await _staticCacheManager.SetAsync(cacheKey, outcome.ContactId);
                    return outcome;
                }
            }
        }

        var created = await _lexwareHttpClient.CreateContactAsync(connection, prepared);
        if (created.IsSuccess && !string.IsNullOrWhiteSpace(created.Data?.Id))
        {
            outcome.ContactId = created.Data.Id;

            // A created contact is cached only when an email produced a cache key.
            if (cacheKey != null)
                await _staticCacheManager.SetAsync(cacheKey, outcome.ContactId);

            await _logService.LogAsync(settings, order.StoreId, LexwareLogType.Info, LexwareLogLevel.Debug,
                $"Lexware contact created: {prepared.Company?.Name ?? $"{prepared.Person?.FirstName} {prepared.Person?.LastName}".Trim()}, order {order.CustomOrderNumber}",
                created.FormatDetails(), order.Id, null);
            return outcome;
        }

        // Falls back to a fixed message when Lexware returned no error text.
        outcome.Error = created.Error ?? "Lexware contact could not be created";
        // When the error text contains this code, a hint naming the order's VAT number is
        // appended.
        if (created.Error?.Contains("1037", StringComparison.InvariantCultureIgnoreCase) ?? false)
            outcome.Error += $" Check that VAT number '{order.VatNumber}' belongs to the chosen VAT type/country.";
        outcome.Details = created.FormatDetails();
        outcome.StopRun = created.IsConnectionProblem;
        outcome.RetryAtUtc = created.RetryAtUtc;
        return outcome;
    }

    #endregion
}

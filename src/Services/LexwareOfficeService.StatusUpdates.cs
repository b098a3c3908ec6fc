/*
 * Reads invoice vouchers changed in Lexware since a stored date, page by page, and copies their
 * status onto the order sync rows and refund sync rows that carry the same document IDs. Progress
 * is kept per organization in one setting, holding either a date plus the page to resume at, or
 * only a date once a listing was read to its end. Each call reads at most 20 pages, and store
 * settings are loaded once per store and reused. A connection problem returns its error text. Any
 * other failed request is logged and returns null. In both of these cases the stored progress
 * stays as it was.
 */
using System.Security.Cryptography;
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public partial class LexwareOfficeService : ILexwareOfficeService
{
    public async Task<string> SyncDocumentStatusUpdatesAsync(string organizationKey, LexwareConnection connection, LexwareRunResult runResult)
    {
        var settingKey = $"{LexwareHttpClient.SettingsPrefix}DiscoverSyncState.{organizationKey}";
        var storedState = await _settingService.GetSettingByKeyAsync<string>(key: settingKey, defaultValue: string.Empty) ?? string.Empty;
        var today = LexwareHttpClient.GetGermanToday();
        // The stored value has the form "date|page" while a listing is unfinished, and only "date"
        // after a complete pass. An empty value means no earlier run.
        var storedSegments = storedState.Split('|');
        var lastRunDate = today;
        var startPage = 0;
        // A valid "date|page" resumes the same listing at that page, with no overlap.
        if (storedSegments.Length == 2
            && TryParseDate(storedSegments[0], out var parsedDate)
            && int.TryParse(storedSegments[1], out var parsedPage)
            && parsedPage >= 0)
        {
            lastRunDate = parsedDate;
            startPage = parsedPage;
        }
        else
        {
            // A date alone means the last pass finished, so the next pass starts the overlap days
            // before it and catches late changes. With no readable date, the pass goes back the
            // initial number of days from today.
            lastRunDate = TryParseDate(storedSegments[0], out var fallbackDate) ? fallbackDate.AddDays(-LexwareOfficeDefaults.StatusCheckOverlapDays) : today.AddDays(-LexwareOfficeDefaults.StatusCheckInitialDays);
        }

        var settingsByStore = new Dictionary<int, LexwareOfficeSettings>();

        // Caches settings per store for this call only, because one page can hold rows from
        // several stores.
        async Task<LexwareOfficeSettings> GetSettingsAsync(int storeId)
        {
            if (!settingsByStore.TryGetValue(storeId, out var storeSettings))
            {
                storeSettings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(storeId);
                settingsByStore[storeId] = storeSettings;
            }

            return storeSettings;
        }

        var stopPaging = false;
        var nextPage = startPage;
        // The cap of 20 pages bounds one call. If the cap is reached, the position is saved below
        // so the next call continues from there.
        for (var page = startPage; !stopPaging && page < startPage + 20; page++)
        {
            // Set before the request, so after the loop it is one past the last page tried.
            nextPage = page + 1;
            var response = await _lexwareHttpClient.GetVoucherListAsync(
                connection,
                "invoice",
                "openInvoice,paidInvoice,voided",
                new List<KeyValuePair<string, string>>
                {
                    new("voucherDateFrom", LexwareHttpClient.FormatDate(lastRunDate)),
                    new("embedded", "total")
                },
                page);
            if (!response.IsSuccess)
            {
                // Returns before progress is saved, so the next call retries from the same stored
                // state.
                if (response.IsConnectionProblem)
                {
                    return response.Error;
                }

                await _logService.LogAsync(await GetSettingsAsync(connection.StoreId), connection.StoreId, LexwareLogType.PaymentStatus, LexwareLogLevel.Error, $"Lexware payment status synchronization failed: {response.Error}", response.FormatDetails());
                return null;
            }

            var items = response.Data?.Content ?? new List<LexwareVoucherListItem>();
            // Blank and duplicate IDs are dropped before the database lookups.
            var invoiceIds = items.Select(item => item.Id).Where(id => !string.IsNullOrWhiteSpace(id)).Distinct().ToArray();
            if (invoiceIds.Any())
            {
                // If the same ID appears twice on a page, the last item wins.
                var itemsById = items
                    .Where(item => !string.IsNullOrWhiteSpace(item.Id))
                    .GroupBy(item => item.Id)
                    .ToDictionary(group => group.Key, group => group.Last());
                foreach (var sync in await _orderSyncService.GetByInvoiceIdsAsync(invoiceIds))
                {
                    if (!itemsById.TryGetValue(sync.InvoiceId, out var item))
                    {
                        continue;
                    }

                    var voucherStatus = item.VoucherStatus;
                    var invoiceNumber = item.VoucherNumber;
                    var total = item.TotalAmount;
                    var modifiedOn = LexwareHttpClient.ParseDateTime(item.UpdatedDate);
                    var settings = await GetSettingsAsync(sync.StoreId);
                    // ApplyDocumentStatusAsync decides what changes on the order row. Only its
                    // MarkedPaid flag is counted in the run result.
                    var applied = await ApplyDocumentStatusAsync(sync, voucherStatus, invoiceNumber, total, modifiedOn, settings, connection);
                    if (applied.MarkedPaid)
                    {
                        runResult.OrdersMarkedPaid++;
                    }
                }

                // The same voucher IDs are also matched against refund rows by their credit note
                // ID.
                foreach (var sync in await _orderSyncService.GetRefundsByCreditNoteIdsAsync(invoiceIds))
                {
                    if (!itemsById.TryGetValue(sync.CreditNoteId, out var item))
                    {
                        continue;
                    }

                    // The row counts as changed when the status differs, ignoring case, or when a
                    // non-blank voucher number differs exactly. For example, stored "open"/"GS-1"
                    // against "OPEN" with a blank number is not a change and is not saved.
                    var refundStatusChanged = !string.Equals(sync.CreditNoteStatus, item.VoucherStatus, StringComparison.InvariantCultureIgnoreCase)
                        || !(string.IsNullOrWhiteSpace(item.VoucherNumber) || string.Equals(sync.CreditNoteNumber, item.VoucherNumber, StringComparison.InvariantCulture));
                    if (!refundStatusChanged)
                    {
                        continue;
                    }

                    sync.CreditNoteStatus = item.VoucherStatus;
                    if (!string.IsNullOrWhiteSpace(item.VoucherNumber))
                    {
                        sync.CreditNoteNumber = CommonHelper.EnsureMaximumLength(item.VoucherNumber, 100);
                    }

                    await _orderSyncService.UpdateRefundAsync(sync);
                }
            }

            // Paging stops when the response does not say Last = false (true, null or no data), or
            // when the page is empty.
            if (response.Data?.Last is not false || !items.Any())
            {
                stopPaging = true;
                break;
            }
        }

        // A finished pass stores only today's date. An unfinished one stores the page before
        // nextPage: starting at 0 and hitting the cap after pages 0 to 19 stores "date|19", so
        // page 19 is read again on the next call.
        await _settingService.SetSettingAsync(settingKey, stopPaging
            ? LexwareHttpClient.FormatDate(today)
            : $"{LexwareHttpClient.FormatDate(lastRunDate)}|{Math.Max(0, nextPage - 1)}");

        return null;
    }
}

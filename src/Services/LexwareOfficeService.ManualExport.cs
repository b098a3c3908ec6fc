/*
 * Exports one order to Lexware on demand and returns the sync record together with the upload
 * result. Order existence, store settings and the license are checked before the per-store lock is
 * taken. The wait for that lock is bounded, so a busy store returns a busy error instead of
 * blocking. Inside the lock the order is read again. Records that are already uploaded or voided
 * return without a new upload. Records that were given up get their attempt counter reset, and the
 * record is then handed to ExportRecordAsync as a manual upload.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Http;
using Nop.Data;
using Nop.Core;
using Nop.Services.Directory;
using Nop.Services.Messages;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Microsoft.Extensions.Logging;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Menu;
using Nop.Services.Security;
using Nop.Services.Configuration;
using Nop.Core.Domain.Security;
using MelveVo.Plugin.Misc.LexwareOffice.Data;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services
{
    public partial class LexwareOfficeService : ILexwareOfficeService
    {
        /// <summary>
        /// Every failure comes back as an ErrorResult value instead of an exception. The record is
        /// null when the failure happens before the sync record is loaded.
        /// </summary>
        public async Task<(LexwareOrderSync Sync, LexwareUploadResult Result)> ExportOrderManuallyAsync(int orderId)
        {
            var order = await _orderService.GetOrderByIdAsync(orderId);
            // A soft-deleted order is reported the same way as a missing one.
            if (order == null || order.Deleted)
            {
                return (null, ErrorResult($"Order #{orderId} not found"));
            }

            var storeSettings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(order.StoreId);
            if (!IsEnabledAndConfigured(storeSettings))
            {
                return (null, ErrorResult("Lexware Office plugin is not enabled or not configured"));
            }

            var licenseError = await CheckLicenseAsync();
            if (!string.IsNullOrEmpty(licenseError))
            {
                return (null, ErrorResult(licenseError));
            }

            var storeLock = GetStoreLock(order.StoreId);
            // Waits at most ManualRunWait for the store's lock, which scheduled runs also use.
            if (!await storeLock.WaitAsync(LexwareOfficeDefaults.ManualRunWait))
            {
                return (null, ErrorResult("synchronization busy, retry"));
            }

            try
            {
                // Reloaded because the order may have been changed or deleted while this call was
                // waiting for the lock.
                order = await _orderService.GetOrderByIdAsync(orderId);
                if (order == null || order.Deleted)
                {
                    return (null, ErrorResult($"Order #{orderId} not found"));
                }

                // Loads the order's sync record, creating it as Pending with Manual source when
                // needed.
                var record = await _orderSyncService.GetOrCreateAsync(order, LexwareSyncStatus.Pending, UploadSource.Manual);

                // An uploaded record with an invoice id returns its existing result, so no second
                // invoice is created.
                if (record.Status == LexwareSyncStatus.Uploaded && !string.IsNullOrWhiteSpace(record.InvoiceId))
                {
                    return (record, GetExistingResult(record));
                }

                if (record.Status == LexwareSyncStatus.Voided && !string.IsNullOrWhiteSpace(record.InvoiceId))
                {
                    // A voided invoice is not exported again; the message points the user to
                    // reissue it in Lexware.
                    return (record, ErrorResult($"Order has been voided in Lexware ({record.InvoiceNumber}) as order/{order.CustomOrderNumber} was deleted - reissue in Lexware"));
                }

                // run manually regardless of state
                if (record.Status == LexwareSyncStatus.Abandoned || record.Status == LexwareSyncStatus.Skipped || record.Status == LexwareSyncStatus.Failed)
                {
                    // Resetting Attempts gives the manual run the full attempt budget. A Pending
                    // record keeps its count.
                    record.Attempts = 0;
                }

                // Forced to Pending so ExportRecordAsync treats the record as an open queue entry.
                record.Status = LexwareSyncStatus.Pending;
                var result = await ExportRecordAsync(record, order, storeSettings, UploadSource.Manual, null, null);
                return (record, result);
            }
            finally
            {
                // Released in finally so that early returns and exceptions do not leave the store
                // locked.
                storeLock.Release();
            }
        }
    }
}

/*
 * Drives the export: queueing orders as sync records, then, per store, uploading due invoices,
 * syncing document status, retrying paid marks, binding accounting documents and sending refund
 * credit notes, in that order. ExportOrdersAsync checks the license once and then calls
 * ExportOrdersPerStoreAsync for each selected store. All stores share one LexwareRunResult, which
 * accumulates counts and errors, and one set of organization keys. A per-store semaphore keeps
 * runs for the same store from overlapping. A stop-run outcome ends that store's remaining work
 * while later stores still run. The queueing methods and event handlers only set records to
 * Pending, and uploads happen in a later run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Models;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Common;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services
{
    public partial class LexwareOfficeService : ILexwareOfficeService
    {
        /// <summary>
        /// Uploaded and AlreadyUploaded both count as success. Any other outcome counts as failed
        /// unless it stops the run; a stop-run outcome is left uncounted because the per-store loop
        /// records it in Errors instead.
        /// </summary>
        protected static void CountUploadResult(LexwareRunResult runResult, LexwareUploadResult result)
        {
            switch (result.Outcome)
            {
                case LexwareUploadResult.UploadOutcome.Uploaded:
                case LexwareUploadResult.UploadOutcome.AlreadyUploaded:
                    runResult.Succeeded++;
                    break;
                case LexwareUploadResult.UploadOutcome.Skipped:
                    runResult.Skipped++;
                    break;
                default:
                    if (!result.StopRun)
                    {
                        runResult.Failed++;
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs every export stage for one store while holding that store's lock. runResult and
        /// checkedOrganizations are shared with the other stores of the same run.
        /// </summary>
        protected virtual async Task ExportOrdersPerStoreAsync(Store store, LexwareRunResult runResult,
            bool waitForRun, ISet<string> checkedOrganizations)
        {
            var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(store.Id);
            if (!IsEnabledAndConfigured(settings))
            {
                return;
            }

            var storeLock = GetStoreLock(store.Id);
            // A manual run waits up to ManualRunWait for a cycle already in progress. A scheduled
            // run gives up at once and reports IsBusy instead of waiting.
            if (!await storeLock.WaitAsync(waitForRun
                ? LexwareOfficeDefaults.ManualRunWait
                : TimeSpan.Zero))
            {
                runResult.IsBusy = true;
                return;
            }

            // Every early return below passes through finally, so the lock is released on stop-run
            // exits and on exceptions alike.
            try
            {
                // Queueing and the refund scan never reach back more than 30 days. An
                // ExportFromDateUtc 90 days back is raised to the 30-day bound, while one 10 days
                // back is kept.
                var lookbackStart = DateTime.UtcNow.AddDays(-30);
                var createdFromUtc = settings.ExportFromDateUtc > lookbackStart
                    ? settings.ExportFromDateUtc
                    : lookbackStart;
                // Scheduled queueing is skipped only when the trigger is EventTriggered. Every
                // other trigger value gets a scan from createdFromUtc with no upper bound.
                if (settings.ExportTrigger != ExportTrigger.EventTriggered)
                {
                    await QueueQualifyingOrdersAsync(store, settings, createdFromUtc, null, UploadSource.Scheduled);
                }

                await FindMissedRefundsAsync(store, settings, createdFromUtc);

                var connection = CreateConnection(settings, store.Id);
                var nowUtc = DateTime.UtcNow;

                // Upload due invoices one at a time.
                var dueOrders = await _orderSyncService.GetDueAsync(store.Id, nowUtc, LexwareOfficeDefaults.QueueBatchSize);
                foreach (var record in dueOrders)
                {
                    runResult.Processed++;
                    // Manual and Bulk sources are kept for the upload. Every other source, Event
                    // included, is uploaded as Scheduled.
                    var source = record.LastSource is UploadSource.Manual or UploadSource.Bulk
                        ? record.LastSource
                        : UploadSource.Scheduled;

                    LexwareUploadResult result;
                    try
                    {
                        result = await ExportRecordAsync(record, null, settings, source, store, connection);
                    }
                    catch (Exception exception)
                    {
                        // An exception during one upload becomes a retryable failure for that
                        // record, so the loop goes on with the next record.
                        result = await FailUploadAsync(record, null, settings, exception.Message,
                            exception.ToString(), LexwareLogType.OrderUpload, retryable: true);
                    }

                    CountUploadResult(runResult, result);
                    // A stop-run result ends the whole store run. Status sync, paid retries,
                    // documents and refunds then wait for the next run.
                    if (result.StopRun)
                    {
                        runResult.Errors.Add($"{store.Name}: {result.ErrorMessage}");
                        return;
                    }
                }

                // Check the document status once per organization and run.
                var organizationKey = string.IsNullOrWhiteSpace(settings.OrganizationId)
                    ? GetKeyHash(settings.ApiKey)
                    : settings.OrganizationId.Trim();
                // Stores sharing an organization reach the status sync once per run: the first
                // store to add the key does it. The key is the trimmed OrganizationId, or a hash
                // of the API key when none is set, and the set compares keys case-insensitively.
                if (checkedOrganizations.Add(organizationKey))
                {
                    var statusError = await SyncDocumentStatusUpdatesAsync(organizationKey, connection, runResult);
                    // A status sync error stops this store's remaining stages, just like a
                    // stop-run upload.
                    if (!string.IsNullOrEmpty(statusError))
                    {
                        runResult.Errors.Add($"{store.Name}: {statusError}");
                        return;
                    }
                }

                // Retry any marking that failed in an earlier run.
                runResult.OrdersMarkedPaid += await RetryMarkOrdersPaidAsync(store.Id, settings, connection);

                // Bind accounting documents to their uploaded invoice.
                var dueDocuments = await _orderSyncService.GetDueDocumentsAsync(
                    store.Id, DateTime.UtcNow, LexwareOfficeDefaults.QueueBatchSize);
                // A document binding is counted only when sent. An exception is recorded as a
                // retryable document failure and is not counted in the run result.
                foreach (var record in dueDocuments)
                {
                    try
                    {
                        var (sent, stopRun, error) = await ProcessSyncRecordAsync(record, settings, connection, null, false);
                        if (sent)
                        {
                            runResult.DocumentsSent++;
                        }

                        if (stopRun)
                        {
                            runResult.Errors.Add($"{store.Name}: {error}");
                            return;
                        }
                    }
                    catch (Exception exception)
                    {
                        await FailDocumentAsync(record, null, settings, exception.Message,
                            exception.ToString(), retryable: true);
                    }
                }

                // Push due refund credit notes, separate clock from invoices.
                var dueRefunds = await _orderSyncService.GetDueRefundsAsync(
                    store.Id, DateTime.UtcNow, LexwareOfficeDefaults.QueueBatchSize);
                foreach (var refund in dueRefunds)
                {
                    try
                    {
                        var (created, stopRun) = await SendRefundAsync(
                            refund, settings, connection, UploadSource.Scheduled);
                        // created has three states: true counts a created credit note, false
                        // counts a failure, and null leaves both counters unchanged.
                        if (created == true)
                        {
                            runResult.RefundsCreated++;
                        }
                        else if (created == false)
                        {
                            runResult.RefundsFailed++;
                        }

                        if (stopRun)
                        {
                            runResult.Errors.Add($"{store.Name}: {refund.LastError}");
                            return;
                        }
                    }
                    catch (Exception exception)
                    {
                        // Unlike documents, a refund exception both counts as failed and records a
                        // retryable failure.
                        runResult.RefundsFailed++;
                        await FailRefundAsync(refund, null, settings, exception.Message,
                            exception.ToString(), retryable: true);
                    }
                }
            }
            finally
            {
                storeLock.Release();
            }
        }

        /// <summary>
        /// Queues an order when the configured trigger fires, or releases an existing record that was
        /// skipped. Idempotent for records that exist already.
        /// </summary>
        protected virtual async Task QueueOnEventAsync(Order order, ExportTrigger trigger, string eventName)
        {
            // Null orders are ignored. All other exceptions are caught and logged below rather
            // than passed on to the event's caller.
            if (order is null)
            {
                return;
            }

            try
            {
                var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(order.StoreId);
                // Nothing happens unless this event is the configured trigger, the plugin is
                // enabled and configured, and the order was created on or after ExportFromDateUtc.
                // No 30-day bound applies here.
                if (settings.ExportTrigger != trigger || !IsEnabledAndConfigured(settings)
                    || order.CreatedOnUtc < settings.ExportFromDateUtc)
                {
                    return;
                }

                var existing = await _orderSyncService.GetByOrderIdAsync(order.Id);
                if (existing is null)
                {
                    // A record is created only when GetExportBlocker finds nothing. A blocked
                    // order gets no record, so a later event can still queue it.
                    if (GetExportBlocker(order, settings, UploadSource.Event) is null)
                    {
                        await _orderSyncService.GetOrCreateAsync(order, LexwareSyncStatus.Pending,
                            UploadSource.Event);
                    }

                    return;
                }

                // Only Skipped records are released, with attempts and retry time cleared. Any
                // other state is left unchanged, so a repeated event does not reset a record that
                // is already queued or done.
                if (existing.Status == LexwareSyncStatus.Skipped
                    && GetExportBlocker(order, settings, UploadSource.Event) is null)
                {
                    existing.Status = LexwareSyncStatus.Pending;
                    existing.Attempts = 0;
                    existing.NextAttemptOnUtc = null;
                    existing.LastSource = UploadSource.Event;
                    await _orderSyncService.UpdateAsync(existing);
                }
            }
            catch (Exception exception)
            {
                await LogMessageAsync($"{eventName}: failed to queue order {order.Id}. {exception.Message}");
            }
        }

        #region Export

        /// <summary>
        /// Uploads due orders for all stores (or a single store).
        /// </summary>
        public virtual async Task<LexwareRunResult> ExportOrdersAsync(int? storeId = null, bool waitForRun = false)
        {
            var runResult = new LexwareRunResult();

            // The license is checked before any store is touched. On failure the message is logged
            // as a warning and returned as the run's only error.
            var licenseError = await CheckLicenseAsync();
            if (!string.IsNullOrEmpty(licenseError))
            {
                await _logger.WarningAsync(licenseError);
                runResult.Errors.Add(licenseError);

                return runResult;
            }

            // Each configured Lexware organisation is checked once per run.
            var checkedOrganizations = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var store in await _storeService.GetAllStoresAsync())
            {
                // With storeId set, every other store is skipped. Without it, all stores run in
                // the order returned.
                if (storeId.HasValue && store.Id != storeId.Value)
                {
                    continue;
                }

                // An exception in one store is recorded in the run result and logged to both the
                // platform log and the plugin log, and the loop moves on to the next store.
                try
                {
                    await ExportOrdersPerStoreAsync(store, runResult, waitForRun, checkedOrganizations);
                }
                catch (Exception exception)
                {
                    runResult.Errors.Add($"{store.Name}: {exception.Message}");
                    await _logger.ErrorAsync($"Lexware export failed for store {store.Id} ({store.Name}).", exception);

                    var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(store.Id);
                    await _logService.LogAsync(settings, store.Id, LexwareLogType.Connection, LexwareLogLevel.Error,
                        $"Export run for store {store.Name} failed: {exception.Message}", exception.ToString());
                }
            }

            return runResult;
        }

        /// <summary>
        /// Queues orders for the next upload run. "Queueing" never uploads; the scheduled task
        /// and the on-demand run pick the records up. Uploaded orders are never re-queued.
        /// </summary>
        public virtual async Task<(int Queued, int Skipped)> QueueOrdersAsync(
            IList<int> orderIds, UploadSource source)
        {
            // Non-positive and duplicate ids are dropped first, e.g. 3, 3, 0, 5 becomes 3, 5.
            var ids = (orderIds ?? new List<int>()).Where(id => id > 0).Distinct().ToArray();
            if (!ids.Any())
            {
                return (0, 0);
            }

            // Settings are loaded per order store, which is not always the current store.
            var orders = await _orderService.GetOrdersByIdsAsync(ids);
            var queued = 0;
            // Settings are cached per store id, so the orders of one store load them only once.
            var settingsByStore = new Dictionary<int, LexwareOfficeSettings>();
            foreach (var order in orders)
            {
                if (!settingsByStore.TryGetValue(order.StoreId, out var settings))
                {
                    settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(order.StoreId);
                    settingsByStore[order.StoreId] = settings;
                }
                if (!IsEnabledAndConfigured(settings))
                {
                    continue;
                }

                var existing = await _orderSyncService.GetByOrderIdAsync(order.Id);
                // An uploaded invoice is never sent again. Only its failed or abandoned document
                // binding and its failed, abandoned or skipped refunds are reset to Pending with
                // attempts cleared. The order counts as queued once if anything was reset;
                // otherwise it counts as skipped.
                if (existing?.Status == LexwareSyncStatus.Uploaded && !string.IsNullOrWhiteSpace(existing.InvoiceId))
                {
                    // The invoice is done. Accounting bindings and refund credit notes can still
                    // be pending or failed, queue those again instead of leaving the order idle.
                    var requeued = false;
                    if (existing.DocumentStatus is LexwareDocumentStatus.Failed
                        or LexwareDocumentStatus.Abandoned)
                    {
                        existing.DocumentStatus = LexwareDocumentStatus.Pending;
                        existing.Attempts = 0;
                        existing.NextAttemptOnUtc = null;
                        existing.LastSource = source;
                        await _orderSyncService.UpdateAsync(existing);
                        requeued = true;
                    }

                    foreach (var refund in await _orderSyncService.GetRefundsByOrderIdAsync(order.Id))
                    {
                        // Failed, abandoned and skipped refunds are queued again.
                        if (refund.Status is LexwareRefundStatus.Failed or LexwareRefundStatus.Abandoned
                            or LexwareRefundStatus.Skipped)
                        {
                            refund.Status = LexwareRefundStatus.Pending;
                            refund.Attempts = 0;
                            refund.NextAttemptOnUtc = null;
                            await _orderSyncService.UpdateRefundAsync(refund);
                            requeued = true;
                        }
                    }

                    if (requeued)
                    {
                        queued++;
                    }

                    continue;
                }

                // A confirmed credit note stands, requeueing it would create a duplicate.
                if (existing?.Status == LexwareSyncStatus.Voided && !string.IsNullOrWhiteSpace(existing.InvoiceId))
                {
                    continue;
                }

                // Blocked orders get no record and count as skipped.
                if (GetExportBlocker(order, settings, source) is not null)
                {
                    continue;
                }

                // A missing record is created as Pending here, and an existing one is reused.
                existing ??= await _orderSyncService.GetOrCreateAsync(order, LexwareSyncStatus.Pending, source);
                // Attempts are reset only for Abandoned, Skipped or Failed records. Any other
                // record keeps its attempt count.
                if (existing.Status is LexwareSyncStatus.Abandoned or LexwareSyncStatus.Skipped or LexwareSyncStatus.Failed)
                {
                    existing.Attempts = 0;
                }

                existing.Status = LexwareSyncStatus.Pending;
                // Clearing NextAttemptOnUtc drops any scheduled retry time.
                existing.NextAttemptOnUtc = null;
                existing.LastSource = source;
                await _orderSyncService.UpdateAsync(existing);
                queued++;
            }

            // Skipped is every id that was not queued, including any id for which no order was
            // returned, e.g. 5 ids with 3 queued gives (3, 2).
            return (queued, ids.Length - queued);
        }

        /// <summary>
        /// Queues every qualifying order in the given date range that has no record yet,
        /// regardless of the export trigger and its lookback window.
        /// </summary>
        public virtual async Task<(int Queued, int Skipped)> QueueMissingOrdersAsync(
            int? storeId, DateTime createdFromUtc, DateTime createdToUtc)
        {
            var queued = 0;
            var existing = 0;

            foreach (var store in await _storeService.GetAllStoresAsync())
            {
                // A null or non-positive storeId means all stores.
                if (storeId.HasValue && storeId.Value > 0 && store.Id != storeId.Value)
                {
                    continue;
                }

                var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(store.Id);
                if (!IsEnabledAndConfigured(settings))
                {
                    continue;
                }

                // The Bulk source and an explicit upper bound are passed, so neither the trigger
                // setting nor the 30-day lookback of the scheduled run applies. The second
                // returned count is reported as Skipped.
                var (storeQueued, storeExisting) = await QueueQualifyingOrdersAsync(
                    store, settings, createdFromUtc, createdToUtc, UploadSource.Bulk);
                queued += storeQueued;
                existing += storeExisting;
            }

            return (queued, existing);
        }

        /// <summary>
        /// Called when an order is placed. Queues the order if it matches the configured trigger.
        /// </summary>
        public virtual Task HandleOrderPlacedAsync(Order order)
        {
            // Each handler passes its own trigger and method name. The name appears only in the
            // failure log message.
            return QueueOnEventAsync(order, ExportTrigger.OrderPlaced, nameof(HandleOrderPlacedAsync));
        }

        /// <summary>
        /// Called when an order is marked as paid. Queues the order if it matches the configured trigger.
        /// </summary>
        public virtual Task HandleOrderPaidAsync(Order order)
        {
            return QueueOnEventAsync(order, ExportTrigger.OrderPaid, nameof(HandleOrderPaidAsync));
        }

        /// <summary>
        /// Called when an order is marked as shipped. Queues the order if it matches the configured trigger.
        /// </summary>
        public virtual Task HandleOrderShippedAsync(Order order)
        {
            return QueueOnEventAsync(order, ExportTrigger.OrderShipped, nameof(HandleOrderShippedAsync));
        }

        /// <summary>
        /// Called when an order is completed. Queues the order if it matches the configured trigger.
        /// </summary>
        public virtual Task HandleOrderCompletedAsync(Order order)
        {
            return QueueOnEventAsync(order, ExportTrigger.OrderCompleted, nameof(HandleOrderCompletedAsync));
        }

        #endregion

        #region Refunds

        /// <summary>
        /// Records one failed attempt and schedules the next one. Returns true when no retry will
        /// follow, either because the error is not retryable or because MaxUploadAttempts (treated
        /// as at least 1) is reached.
        /// </summary>
        protected static bool RegisterFailedAttempt(LexwareRefundSync refund, LexwareOfficeSettings settings,
            string error, bool retryable)
        {
            var maxAttempts = Math.Max(1, settings.MaxUploadAttempts);
            refund.Attempts++;
            refund.LastError = CommonHelper.EnsureMaximumLength(error, 4000);

            if (!retryable || refund.Attempts >= maxAttempts)
            {
                refund.NextAttemptOnUtc = null;
                return true;
            }

            var delays = LexwareOfficeDefaults.RetryDelays;
            // The delay index is capped at the last entry: with three delays, attempt 1 uses the
            // first delay and attempt 5 uses the third.
            refund.NextAttemptOnUtc = DateTime.UtcNow + delays[Math.Min(refund.Attempts, delays.Length) - 1];
            return false;
        }

        protected static string DescribeRefund(LexwareRefundSync refund, Order order)
        {
            // A missing order falls back to '#' followed by the order id.
            var orderReference = order?.CustomOrderNumber ?? $"#{refund.OrderId}";

            // Void refunds are described as void credit notes. All others show the amount with two
            // decimals.
            return refund.RefundType == LexwareRefundType.Void
                ? $"void credit note for order {orderReference}"
                : $"{refund.Amount:0.00} €-Rückerstattung für Bestellung {orderReference}";
        }

        /// <summary>
        /// Sets the refund to Skipped, clears its retry time so it is no longer scheduled, and logs
        /// a warning. QueueOrdersAsync can later put a skipped refund back to Pending.
        /// </summary>
        protected virtual async Task SkipRefundAsync(LexwareRefundSync refund, Order order,
            LexwareOfficeSettings settings, string reason)
        {
            refund.Status = LexwareRefundStatus.Skipped;
            refund.LastError = CommonHelper.EnsureMaximumLength(reason, 4000);
            refund.NextAttemptOnUtc = null;
            await _orderSyncService.UpdateRefundAsync(refund);

            await _logService.LogAsync(settings, refund.StoreId, LexwareLogType.CreditNote, LexwareLogLevel.Warning,
                $"{DescribeRefund(refund, order)} wurde nicht übertragen: {reason}", null, refund.OrderId);
        }
        #endregion
    }
}

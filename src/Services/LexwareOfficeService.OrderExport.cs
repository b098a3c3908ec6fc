/*
 * Runs the order export pipeline: it queues qualifying orders, exports one sync record to Lexware
 * as an invoice or a voucher, and records each outcome. ExportRecordAsync avoids duplicate
 * documents in several ways. A record that already holds an invoice id is treated as uploaded.
 * Before each create call, the record is saved with an uncertainty marker, so that a crash or
 * unclear answer leads the next attempt to search Lexware for the document before creating
 * another. FailUploadAsync counts an attempt and writes a log entry and an order note.
 * PostponeAsync only reschedules the record and asks the caller to stop the run, without counting
 * an attempt. GetTriggerFilters turns the export trigger setting into status filters, and
 * QueueQualifyingOrdersAsync applies them page by page to create new records or revive skipped
 * ones.
 */
#nullable enable
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Infrastructure.Cache;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services
{
    public partial class LexwareOfficeService : ILexwareOfficeService
    {
        #region Utilities

        /// <summary>
        /// Stops execution after an incomplete lookup without increasing the retry attempt
        /// </summary>
        protected virtual async Task<LexwareUploadResult> PostponeAsync(LexwareOrderSync record, Order? order,
            LexwareOfficeSettings settings, string error, DateTime? retryAtUtc)
        {
            // The error is cut to 4000 characters before it is stored.
            record.LastError = CommonHelper.EnsureMaximumLength(error, 4000);
            // Attempts are left unchanged, unlike in FailUploadAsync. The next attempt time is
            // derived from the retry hint passed in, which may be null.
            record.NextAttemptOnUtc = GetPostponeUntilUtc(retryAtUtc);
            await _orderSyncService.UpdateAsync(record);

            await _logService.LogAsync(settings, record.StoreId, LexwareLogType.OrderUpload,
                LexwareLogLevel.Error,
                $"Lexware found no complete answer for the order creation. The order stays untouched " +
                $"for the next run. ({error}) Order: {GetOrderNumber(order, record)}. " +
                $"Next attempt on {record.NextAttemptOnUtc}.", orderId: record.OrderId);

            // StopRun asks the caller to end the current run instead of continuing with the next
            // record.
            return new LexwareUploadResult
            {
                Outcome = LexwareUploadResult.UploadOutcome.Failed,
                ErrorMessage = error,
                StopRun = true
            };
        }

        /// <summary>
        /// Registers and logs a failed upload attempt
        /// </summary>
        protected virtual async Task<LexwareUploadResult> FailUploadAsync(LexwareOrderSync record, Order? order,
            LexwareOfficeSettings settings, string error, string? details, LexwareLogType logType,
            bool retryable, string? sku = null)
        {
            if (string.IsNullOrWhiteSpace(error))
                error = "Unbekannter Fehler bei der Lexware-Übertragung.";

            // Used only for the "x/y" text here. Math.Max keeps a setting of 0 or less from
            // printing "/0", e.g. 0 shows as "/1".
            var maxAttempts = Math.Max(1, settings.MaxUploadAttempts);
            var abandoned = RegisterFailedAttempt(record, settings, error, retryable);
            // RegisterFailedAttempt reports whether the record was given up. A given-up record
            // becomes Failed; otherwise it stays Pending for the retry at NextAttemptOnUtc.
            record.Status = abandoned ? LexwareSyncStatus.Failed : LexwareSyncStatus.Pending;
            await _orderSyncService.UpdateAsync(record);

            await _logService.LogAsync(settings, record.StoreId, logType, LexwareLogLevel.Error,
                $"Lexware export failed. Order: {GetOrderNumber(order, record)}, attempt " +
                $"{record.Attempts}/{maxAttempts}, error: {error}", details, record.OrderId, sku);

            var note = $"Order export via Lexware failed, attempt {record.Attempts}/{maxAttempts}, error: {error}";
            note += abandoned
                ? ". The export has been given up."
                : $". The next attempt will be made on {record.NextAttemptOnUtc}.";
            await AddOrderNoteAsync(record.OrderId, note);

            return new LexwareUploadResult
            {
                Outcome = LexwareUploadResult.UploadOutcome.Failed,
                ErrorMessage = error,
                ErrorDetails = details,
                FailedStep = logType,
                Retryable = retryable,
                Sku = sku
            };
        }

        /// <summary>
        /// Processes exactly one queue entry
        /// </summary>
        protected virtual async Task<LexwareUploadResult> ExportRecordAsync(LexwareOrderSync record, Order? order,
            LexwareOfficeSettings settings, UploadSource source, Store? store = null,
            LexwareConnection? connection = null)
        {
            // An entry that already finished or was voided must not create a second invoice
            if ((record.Status == LexwareSyncStatus.Uploaded || record.Status == LexwareSyncStatus.Voided)
                && !string.IsNullOrWhiteSpace(record.InvoiceId))
            {
                return GetExistingResult(record);
            }

            // Loads the order from the record when the caller passed none; it stays null if the
            // order no longer exists.
            order ??= await _orderService.GetOrderByIdAsync(record.OrderId);

            // A Lexware document was already verified before. Re-uploading may duplicate it if local state was lost.
            if (order is not null && !string.IsNullOrWhiteSpace(record.InvoiceId))
            {
                // Any record whose order exists and which holds an invoice id is marked Uploaded,
                // and its error and schedule are cleared instead of creating the document again.
                record.Status = LexwareSyncStatus.Uploaded;
                record.LastError = null;
                record.NextAttemptOnUtc = null;
                await _orderSyncService.UpdateAsync(record);
                return GetExistingResult(record);
            }

            var blocker = GetExportBlocker(order, settings, source);
            // A blocked record is skipped at once unless its order exists and a previous create is
            // still uncertain. In that case the flow continues so that SkipUncertainRecordAsync
            // can check the earlier result.
            if (blocker is not null
                && (order is null || record.UncertainSinceUtc is null))
            {
                return await SkipRecordAsync(record, order, settings, blocker);
            }

            // The store is looked up only when the caller supplied none.
            store ??= await _storeService.GetStoreByIdAsync(order.StoreId);

            // A missing store is a counted failure that is not retried.
            if (store is null)
                return await FailUploadAsync(record, order, settings,
                    $"The store of the order could not be found (Order '{order.CustomOrderNumber}', StoreId {order.StoreId}).",
                    null, LexwareLogType.OrderUpload, retryable: false);

            // Disabled or unconfigured settings lead to SkipRecordAsync rather than
            // FailUploadAsync.
            if (!IsEnabledAndConfigured(settings))
                return await SkipRecordAsync(record, order, settings, "Lexware Office is currently disabled or not configured.");

            connection ??= CreateConnection(settings, order.StoreId);
            // The source is recorded before any outcome, so failures and postponements from here
            // on are attributed to this run's source.
            record.LastSource = source;

            var countryClassifications = await GetCountryClassificationsAsync(settings, order.StoreId);
            // The draft is also built for blocked uncertain records, because
            // SkipUncertainRecordAsync receives it together with the connection.
            var draft = await _invoiceBuilder.BuildInvoiceAsync(order, settings, countryClassifications, store);
            if (blocker is not null)
            {
                return await SkipUncertainRecordAsync(record, order, settings, connection, draft, blocker);
            }

            if (!string.IsNullOrEmpty(draft.Error))
                return await FailUploadAsync(record, order, settings, draft.Error, null, draft.FailedStep,
                    draft.Retryable, draft.Sku);

            // === Contact ======================================================
            ContactOutcome? contact = null;
            // A contact is resolved in per-customer mode, or whenever the draft itself requires
            // one.
            if (settings.ContactMode == ContactMode.PerCustomer || draft.RequiresContact)
            {
                contact = await ResolveContactAsync(order, settings, draft, connection);
                if (contact.StopRun)
                    return await PostponeAsync(record, order, settings, contact.Error!, contact.RetryAtUtc);

                // A missing contact id is a counted, retryable failure.
                if (string.IsNullOrWhiteSpace(contact.ContactId))
                    return await FailUploadAsync(record, order, settings,
                        $"The contact could not be created or found in Lexware Office: {contact.Error}",
                        contact.Details, LexwareLogType.Contact, retryable: true);

                if (draft.Invoice is not null)
                {
                    draft.Invoice.Address.ContactId = contact.ContactId;
                }

                if (draft.Voucher is not null)
                {
                    draft.Voucher.ContactId = contact.ContactId;
                    // The voucher is switched from the collective contact to the resolved contact,
                    // and its free-text contact name is removed.
                    draft.Voucher.UseCollectiveContact = false;
                    draft.Voucher.ContactName = null;
                }
            }

            // The search for an existing document runs when an earlier create is still uncertain.
            // For sales vouchers it also runs after any earlier attempt or stored error.
            if (record.UncertainSinceUtc is not null
                || (settings.DocumentType == DocumentType.SalesVoucher
                    && (record.Attempts > 0 || !string.IsNullOrWhiteSpace(record.LastError))))
            {
                var lookup = await FindExistingDocumentAsync(draft, settings, connection, record, contact?.ContactId);
                if (lookup.StopRun)
                {
                    return await PostponeAsync(record, order, settings, lookup.Error!, lookup.RetryAtUtc);
                }

                if (!string.IsNullOrEmpty(lookup.Error))
                    return await FailUploadAsync(record, order, settings,
                        $"The uncertain result of order {order.CustomOrderNumber} could not be checked: {lookup.Error}",
                        lookup.Details, LexwareLogType.OrderUpload, retryable: true);

                if (!string.IsNullOrWhiteSpace(lookup.MatchId))
                {
                    // A document that already exists is linked with alreadyExisted set, instead of
                    // being created a second time.
                    return await LinkUploadedAsync(record, order, settings, connection, lookup.MatchId!, draft,
                        null, alreadyExisted: true);
                }
            }

            // Article numbers are resolved at the latest possible point
            if (draft.Invoice is not null)
                await MapArticlesAsync(settings, draft, connection, order);

            // The marker is saved before the API call, so a crash or an unclear answer leaves
            // UncertainSinceUtc set and the next attempt searches first. For invoices, a hash of
            // the introduction and remark is stored with it; vouchers store null.
            record.UncertainSinceUtc = DateTime.UtcNow;
            record.UncertainTextHash = draft.Invoice is null
                ? null
                : GetTextHash(draft.Invoice.Introduction, draft.Invoice.Remark);
            await _orderSyncService.UpdateAsync(record);

            // === Create the document ==========================================
            LexwareResponse<LexwareCreatedResource> response;
            if (draft.Invoice is not null)
            {
                response = await _lexwareHttpClient.CreateInvoiceAsync(connection, draft.Invoice, settings.FinalizeInvoices);
            }
            else
            {
                response = await _lexwareHttpClient.CreateVoucherAsync(connection, draft.Voucher!);
            }

            // Counted as created only when the call succeeded and returned a non-empty id.
            if (response.IsSuccess && !string.IsNullOrWhiteSpace(response.Data?.Id))
            {
                return await LinkUploadedAsync(record, order, settings, connection, response.Data.Id!, draft,
                    response, alreadyExisted: false);
            }

            // A success without an id also counts as uncertain, because the document may exist in
            // Lexware.
            var uncertain = response.IsUncertain || response.IsSuccess;
            if (!uncertain)
            {
                // A clear error response removes the marker, so the next attempt creates the
                // document without searching first.
                record.UncertainSinceUtc = null;
                record.UncertainTextHash = null;
            }

            // Without a HTTP response creation is technically uncertain. The retry first checks
            // whether the document was created despite a network error. Error responses remain retryable.
            if (response.IsConnectionProblem)
            {
                // Connection problems postpone the record without counting an attempt; the marker
                // stays set if the response counted as uncertain.
                return await PostponeAsync(record, order, settings, response.Error, response.RetryAtUtc);
            }

            // A failed contact creation must not remain cached.
            if (!string.IsNullOrEmpty(contact?.CacheKey))
            {
                // The cached contact id is removed under a key hashed from the API key, so the
                // next attempt resolves the contact again.
                await _staticCacheManager.RemoveAsync(LexwareCacheKeys.ContactIdCacheKey,
                    GetKeyHash(connection.ApiKey), contact!.CacheKey!);
            }

            // A success without an id gets its own message; otherwise the response error is used,
            // or "Unknown error." when there is none.
            var error = response.IsSuccess ? "Unexpected response without a Lexware ID." : response.Error ?? "Unknown error.";
            var details = response.FormatDetails();
            var text = error;
            if (uncertain)
                text += " The result is not verified; automatic retries are paused until the answer or finalization is checked.";
            // Every remaining outcome is a counted, retryable failure; uncertain ones carry the
            // extra note about paused retries.
            return await FailUploadAsync(record, order, settings, text, details, LexwareLogType.OrderUpload, retryable: true);
        }

        /// <summary>
        /// Filtered query for queueable orders
        /// </summary>
        protected static (List<int> OrderStatusIds, List<int> PaymentStatusIds, List<int>? ShippingStatusIds) GetTriggerFilters(
            LexwareOfficeSettings settings)
        {
            // By default every order status except Cancelled and every payment status except
            // Refunded and Voided qualify, and shipping status is not filtered (null).
            var orderStatusIds = Enum.GetValues<OrderStatus>()
                .Where(status => status != OrderStatus.Cancelled)
                .Select(status => (int)status)
                .ToList();

            var paymentStatusIds = Enum.GetValues<PaymentStatus>()
                .Where(status => status != PaymentStatus.Refunded && status != PaymentStatus.Voided)
                .Select(status => (int)status)
                .ToList();

            List<int>? shippingStatusIds = null;

            // Each trigger narrows only one filter and keeps the defaults for the others. For
            // example, OrderShipped requires Shipped or Delivered while still excluding Cancelled
            // orders. Any other trigger value keeps all defaults.
            switch (settings.ExportTrigger)
            {
                case ExportTrigger.OrderPaid:
                    paymentStatusIds = [(int)PaymentStatus.Paid, (int)PaymentStatus.PartiallyRefunded];
                    break;
                case ExportTrigger.OrderShipped:
                    shippingStatusIds = [(int)ShippingStatus.Shipped, (int)ShippingStatus.Delivered];
                    break;
                case ExportTrigger.OrderCompleted:
                    orderStatusIds = [(int)OrderStatus.Complete];
                    break;
            }

            return (orderStatusIds, paymentStatusIds, shippingStatusIds);
        }

        /// <summary>
        /// Queues all qualifying orders of a store
        /// </summary>
        protected virtual async Task<(int Queued, int Existing)> QueueQualifyingOrdersAsync(Store store,
            LexwareOfficeSettings settings, DateTime createdFromUtc, DateTime? createdToUtc, UploadSource source)
        {
            var (orderStatusIds, paymentStatusIds, shippingStatusIds) = GetTriggerFilters(settings);

            var queued = 0;
            var existing = 0;

            var pageIndex = 0;
            // Pages of ScanPageSize orders are read until HasNextPage is false.
            while (true)
            {
                var orders = await _orderService.SearchOrdersAsync(storeId: store.Id,
                    createdFromUtc: createdFromUtc, createdToUtc: createdToUtc,
                    osIds: orderStatusIds, psIds: paymentStatusIds, ssIds: shippingStatusIds,
                    pageIndex: pageIndex, pageSize: LexwareOfficeDefaults.ScanPageSize);

                // Sync records for the whole page are loaded in one call instead of one lookup per
                // order.
                var linkedRecords = await _orderSyncService.GetByOrderIdsAsync(orders.Select(order => order.Id).ToArray());
                // Expects at most one sync record per order; ToDictionary throws on a duplicate
                // OrderId.
                var recordsByOrder = linkedRecords.ToDictionary(record => record.OrderId);
                foreach (var order in orders)
                {
                    if (!recordsByOrder.TryGetValue(order.Id, out var record))
                    {
                        // The blocker is always evaluated as a Scheduled upload, while the new
                        // record is stored with the given source.
                        if (GetExportBlocker(order, settings, UploadSource.Scheduled) is null)
                        {
                            await _orderSyncService.GetOrCreateAsync(order, LexwareSyncStatus.Pending, source);
                            queued++;
                        }

                        continue;
                    }

                    // A skipped record whose blocker no longer applies is revived as Pending, is
                    // due immediately, and counts as queued.
                    if (record.Status == LexwareSyncStatus.Skipped
                        && GetExportBlocker(order, settings, UploadSource.Scheduled) is null)
                    {
                        record.Status = LexwareSyncStatus.Pending;
                        record.NextAttemptOnUtc = null;
                        record.LastSource = source;
                        await _orderSyncService.UpdateAsync(record);
                        queued++;
                    }
                    else
                    {
                        // Every other linked record counts as existing, including skipped records
                        // that are still blocked.
                        existing++;
                    }
                }

                if (!orders.HasNextPage)
                    break;

                pageIndex++;
            }

            return (queued, existing);
        }

        #endregion
    }
}

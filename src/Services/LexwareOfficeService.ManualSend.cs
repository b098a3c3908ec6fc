/*
 * Provides manual triggers that send the document of one uploaded invoice, or push one refund to
 * Lexware. Both take the same per-store lock as the scheduled sweeps. Each trigger validates the
 * record, settings and license before waiting for the lock. After getting the lock it re-reads the
 * record and checks it again. Errors are returned as localization resource keys or as the license
 * message, and a null error means success.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Domain;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public partial class LexwareOfficeService : ILexwareOfficeService
{
    #region Methods

    /// <summary>
    /// Sends the document of a single order's uploaded invoice. Manual runs use the store's shared run
    /// window, so a busy store returns an error.
    /// </summary>
    public async Task<(LexwareOrderSync Sync, string Error)> SendDocumentManuallyAsync(int orderId) {

        var syncRecord = await _orderSyncService.GetByOrderIdAsync(orderId);
        // Only a record in Uploaded status with an invoice id can have its document sent. A
        // missing record and every other state share the NoSyncRecord key.
        if (syncRecord == null || syncRecord.Status != LexwareSyncStatus.Uploaded || string.IsNullOrWhiteSpace(syncRecord.InvoiceId))
            return (syncRecord, "Plugins.MelveVo.Misc.LexwareOffice.Order.NoSyncRecord");
        // Records exported as another document type, such as a sales voucher, return NotReady.
        if (syncRecord.DocumentType != DocumentType.Invoice)
            return (syncRecord, "Plugins.MelveVo.Misc.LexwareOffice.Order.NotReady");

        // Settings are loaded for the record's own store, not for the current store context.
        var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(syncRecord.StoreId);
        if (!IsEnabledAndConfigured(settings))
            return (syncRecord, "Plugins.MelveVo.Misc.LexwareOffice.Order.NotConfigured");

        var licenseError = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(licenseError))
            return (syncRecord, licenseError);

        // Shared orders/refunds run window: a concurrent API sweep must not touch this store.
        var runLock = GetStoreLock(syncRecord.StoreId);
        if (!await runLock.WaitAsync(LexwareOfficeDefaults.ManualRunWait))
            return (syncRecord, "Plugins.MelveVo.Misc.LexwareOffice.Manual.AlreadyRunning");
        try {
            // Re-read inside the window: an API sweep may have changed this order meanwhile.
            syncRecord = await _orderSyncService.GetByOrderIdAsync(orderId);
            if (syncRecord == null || syncRecord.Status != LexwareSyncStatus.Uploaded || string.IsNullOrWhiteSpace(syncRecord.InvoiceId))
                return (syncRecord, "Plugins.MelveVo.Misc.LexwareOffice.Order.NoSyncRecord");

            // A connection is built for the record's store. The second value of the result tuple
            // is not used here.
            var (ok, _, error) = await ProcessSyncRecordAsync(syncRecord, settings, CreateConnection(settings, syncRecord.StoreId), null, true);

            // The call counts as failed when ok is false or an error is set. A failure without
            // error text falls back to the Unexpected key.
            return (syncRecord, !ok || !string.IsNullOrEmpty(error)
                ? error ?? "Plugins.MelveVo.Misc.LexwareOffice.Sync.Unexpected"
                : null);
        }
        finally {
            runLock.Release();
        }
    }

    /// <summary>
    /// Manually syncs a single refund. Busy store returns an error.
    /// </summary>
    public async Task<(LexwareRefundSync Refund, string Error)> SendRefundManuallyAsync(int refundId) {
        var refundSync = await _orderSyncService.GetRefundByIdAsync(refundId);
        if (refundSync == null)
            return (null, "Plugins.MelveVo.Misc.LexwareOffice.Refund.NotFound");
        // Refunds that are already Created are not sent again.
        if (refundSync.Status == LexwareRefundStatus.Created)
            return (refundSync, "Plugins.MelveVo.Misc.LexwareOffice.Refund.AlreadyUploaded");

        var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(refundSync.StoreId);
        if (!IsEnabledAndConfigured(settings))
            return (refundSync, "Plugins.MelveVo.Misc.LexwareOffice.Order.NotConfigured");

        var licenseError = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(licenseError))
            return (refundSync, licenseError);

        var runLock = GetStoreLock(refundSync.StoreId);
        if (!await runLock.WaitAsync(LexwareOfficeDefaults.ManualRunWait))
            return (refundSync, "Plugins.MelveVo.Misc.LexwareOffice.Manual.AlreadyRunning");
        try {
            // Re-read inside the window: the API sweep may have uploaded this refund while we were waiting.
            refundSync = await _orderSyncService.GetRefundByIdAsync(refundId);
            if (refundSync == null)
                return (null, "Plugins.MelveVo.Misc.LexwareOffice.Refund.NotFound");
            if (refundSync.Status == LexwareRefundStatus.Created)
                return (refundSync, "Plugins.MelveVo.Misc.LexwareOffice.Refund.AlreadyUploaded");

            // Every status except Failed gets its attempt counter reset. A Failed refund keeps its
            // count, so repeated manual sends keep moving toward the attempt limit.
            if (refundSync.Status != LexwareRefundStatus.Failed)
                refundSync.Attempts = 0;
            // Set to Pending before sending so SendRefundAsync processes the refund as an open
            // entry.
            refundSync.Status = LexwareRefundStatus.Pending;

            // ok is nullable. GetValueOrDefault turns null into false, so an undecided result is
            // reported as a failure using the record's LastError.
            var (ok, _) = await SendRefundAsync(refundSync, settings, CreateConnection(settings, refundSync.StoreId), UploadSource.Manual);

            return (refundSync, !ok.GetValueOrDefault()
                ? refundSync.LastError ?? "Plugins.MelveVo.Misc.LexwareOffice.Sync.Unexpected"
                : null);
        }
        finally {
            // Released in finally so that early returns and exceptions do not leave the store
            // locked.
            runLock.Release();
        }
    }

    #endregion
}

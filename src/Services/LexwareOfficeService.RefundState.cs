/*
 * Keeps each refund sync row in step with what happened in Lexware: a failed attempt, a wait
 * behind another running job, a finished credit note, or a skipped row that may now be tried
 * again. Each path changes fields on the LexwareRefundSync row and saves it through
 * UpdateRefundAsync before it logs, so the stored state is written even if logging or the order
 * note fails. FailRefundAsync and CompleteRefundAsync are the two end points, and
 * CompleteKnownCreditNoteAsync leads into the second once a credit note ID is known.
 * ExcludeOwnedByOtherRefundsAsync narrows candidate credit note IDs so that one note is not linked
 * to two refund rows.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Infrastructure;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public partial class LexwareOfficeService : ILexwareOfficeService
{
    /// <summary>
    /// Records one failed attempt, then decides from RegisterFailedAttempt whether the refund stays
    /// Pending for a later retry or ends as Failed. The order note says which case applies.
    /// </summary>
    protected virtual async Task FailRefundAsync(LexwareRefundSync refund, Order order, LexwareOfficeSettings settings, string error, string details, bool retryable)
    {
        // A blank error gets a fixed default text, so the log entry and the order note never end
        // in an empty reason.
        if (string.IsNullOrWhiteSpace(error))
            error = "Der Lexware-Datensatz wurde nicht gefunden.";

        // This value is used only in the "attempt x/y" texts. A setting of 0 or less is shown as
        // 1.
        var maxAttempts = Math.Max(1, settings.MaxUploadAttempts);
        var abandoned = RegisterFailedAttempt(refund, settings, error, retryable);
        refund.Status = abandoned
            ? LexwareRefundStatus.Failed
            : LexwareRefundStatus.Pending;
        await _orderSyncService.UpdateRefundAsync(refund);

        var description = DescribeRefund(refund, order);

        await _logService.LogAsync(settings, refund.StoreId, LexwareLogType.Error, LexwareLogLevel.Error, $"{description} fehlgeschlagen (Versuch {refund.Attempts}/{maxAttempts}): {error}", details, refund.OrderId);
        await AddOrderNoteAsync(refund.OrderId,
            $"{description}-Automatik fehlgeschlagen (Versuch {refund.Attempts}/{maxAttempts}): {error}" +
            (abandoned
                ? " Alle zugehörigen Lexware-Gutschriften müssen vor einer automatischen Erstattung kontrolliert oder zurückgenommen werden."
                : $" Automatischer neuer Versuch nach {refund.NextAttemptOnUtc:yyyy-MM-dd HH:mm:ss} UTC."));
    }

    /// <summary>
    /// Leaves Status and Attempts as they are, so waiting for another running job does not count as
    /// a failed attempt. Only the error text and the next attempt time change.
    /// </summary>
    protected virtual async Task PostponeRefundAsync(LexwareRefundSync refund, LexwareOfficeSettings settings, string error, DateTime? retryAtUtc)
    {
        refund.LastError = CommonHelper.EnsureMaximumLength(error, 4000);
        refund.NextAttemptOnUtc = GetPostponeUntilUtc(retryAtUtc);
        await _orderSyncService.UpdateRefundAsync(refund);
        await _logService.LogAsync(settings, refund.StoreId, LexwareLogType.Refund, LexwareLogLevel.Warning, $"Die Erstattung wartet, weil bereits ein Lexware-Vorgang läuft: {error}. Nächster Versuch: {refund.NextAttemptOnUtc:yyyy-MM-dd HH:mm:ss} UTC.", null, refund.OrderId);
    }

    /// <summary>
    /// Resets every retry field, so a later failure on the same row starts counting from zero
    /// again.
    /// </summary>
    protected virtual async Task CompleteRefundAsync(LexwareRefundSync refund, Order order, LexwareOfficeSettings settings, string message, string details, string warning = null)
    {
        refund.Status = LexwareRefundStatus.Created;
        refund.Attempts = 0;
        // A warning is kept in LastError even on success. It also raises the log level to Warning,
        // but the order note gets only the plain message.
        refund.LastError = string.IsNullOrEmpty(warning)
            ? null
            : CommonHelper.EnsureMaximumLength(warning, 4000);
        refund.NextAttemptOnUtc = null;
        refund.UncertainSinceUtc = null;
        refund.CompletedOnUtc = DateTime.UtcNow;
        await _orderSyncService.UpdateRefundAsync(refund);

        await _logService.LogAsync(settings, refund.StoreId, LexwareLogType.CreditNote,
            string.IsNullOrEmpty(warning) ? LexwareLogLevel.Information : LexwareLogLevel.Warning,
            message + (string.IsNullOrEmpty(warning) ? string.Empty : $" Hinweis: {warning}"), details, refund.OrderId);
        await AddOrderNoteAsync(refund.OrderId, message);
    }

    /// <summary>
    /// Puts skipped refunds of an order back in the queue with no delay and a fresh attempt count.
    /// LinkUploadedAsync calls it once the order's own Lexware document exists.
    /// </summary>
    protected virtual async Task RequeueSkippedRefundsAsync(int orderId)
    {
        foreach (var refund in await _orderSyncService.GetRefundsByOrderIdAsync(orderId))
        {
            // Rows that already have a credit note ID stay skipped, so no second credit note is
            // created for them.
            if (refund.Status != LexwareRefundStatus.Skipped || !string.IsNullOrWhiteSpace(refund.CreditNoteId))
                continue;

            refund.Status = LexwareRefundStatus.Pending;
            refund.Attempts = 0;
            refund.NextAttemptOnUtc = null;
            await _orderSyncService.UpdateRefundAsync(refund);
        }
    }

    /// <summary>
    /// Returns the candidate credit note IDs that no other refund row holds. For example, with
    /// candidates ["A","a"," "] and refund 7 holding "a", a call for refund 5 returns an empty
    /// list.
    /// </summary>
    protected virtual async Task<IList<string>> ExcludeOwnedByOtherRefundsAsync(IEnumerable<string> creditNoteIds, int refundId)
    {
        // Distinct is case-sensitive here, but the owned set below ignores case, so "A" and "a"
        // stay two candidates yet are removed together.
        var ids = creditNoteIds.Where(id => !string.IsNullOrWhiteSpace(id)).Distinct().ToList();
        if (!ids.Any())
            return ids;

        var claims = await _orderSyncService.GetRefundsByCreditNoteIdsAsync(ids.ToArray());
        var owned = claims
            .Where(item => item.Id != refundId)
            .Select(item => item.CreditNoteId)
            .ToHashSet(StringComparer.InvariantCultureIgnoreCase);

        return ids.Where(id => !owned.Contains(id)).ToList();
    }

    /// <summary>
    /// Fills in the credit note number and status where possible, marks a void refund on the order
    /// row, and completes the refund. It always returns success and never stops the run.
    /// </summary>
    protected virtual async Task<(bool? Success, bool StopRun)> CompleteKnownCreditNoteAsync(LexwareRefundSync refund, LexwareOrderSync record, Order order, LexwareOfficeSettings settings, LexwareConnection connection)
    {
        // For sales vouchers no credit note is loaded, so the completion message falls back to the
        // credit note ID.
        if (record.DocumentType != DocumentType.SalesVoucher)
        {
            var previewResponse = await _lexwareHttpClient.GetCreditNoteAsync(connection, refund.CreditNoteId);
            // A failed lookup is ignored here, and the refund is still completed with the data it
            // already has.
            if (previewResponse.IsSuccess && previewResponse.Data != null)
            {
                refund.CreditNoteNumber = CommonHelper.EnsureMaximumLength(previewResponse.Data.VoucherNumber, 100);
                refund.CreditNoteStatus = previewResponse.Data.VoucherStatus;
            }
        }

        // A void refund also marks the order's own sync row as Voided, and it saves that row only
        // when its status actually changes.
        if (refund.RefundType == LexwareRefundType.Void && record.Status != LexwareSyncStatus.Voided)
        {
            record.Status = LexwareSyncStatus.Voided;
            await _orderSyncService.UpdateAsync(record);
        }

        await CompleteRefundAsync(refund, order, settings,
            $"{DescribeRefund(refund, order)} wurde in Lexware angelegt: {refund.CreditNoteNumber ?? refund.CreditNoteId}.",
            null);
        return (true, false);
    }
}

/*
 * Sends one stored refund row to Lexware. SendRefundAsync loads the order and sync row and hands
 * rows that already have a credit note id to CompleteKnownCreditNoteAsync. It re-schedules when
 * the original upload is still pending or failed, and skips a row when the order or record is gone
 * or voided, when the setting is off for a non-manual run, or on an organization mismatch.
 * Otherwise it routes by document type: sales vouchers go to SendCreditVoucherAsync, all else to
 * SendCreditNoteAsync. Results are (Success, StopRun): true for created, false for failed, null
 * for postponed or skipped. StopRun is true only after a connection problem postponed the refund.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Nop.Core;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Stores;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using System.Text.Json;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public partial class LexwareOfficeService : ILexwareOfficeService
{
    protected virtual async Task<(bool? Success, bool StopRun)> SendCreditVoucherAsync(
        LexwareRefundSync refund,
        LexwareOrderSync record,
        Order order,
        LexwareOfficeSettings settings,
        LexwareConnection connection,
        IList<LexwareRefundSync> orderRefunds)
    {
        // The original invoice supplies the totals and the data for the credit voucher. A
        // connection problem postpones the refund and stops the run; any other failure marks it
        // failed.
        var invoice = await _lexwareHttpClient.GetVoucherAsync(connection, record.InvoiceId);
        var originalInvoice = invoice.Data;
        if (!invoice.IsSuccess || originalInvoice == null)
        {
            if (invoice.IsConnectionProblem)
            {
                await PostponeRefundAsync(refund, settings, invoice.Error, invoice.RetryAtUtc);
                return (null, true);
            }

            await FailRefundAsync(
                refund,
                order,
                settings,
                $"Could not load Lexware invoice {record.InvoiceNumber}. {invoice.Error}",
                invoice.FormatDetails(),
                true);
            return (false, false);
        }

        // A void is skipped when another full refund for the order was already created in Lexware.
        if (refund.RefundType == LexwareRefundType.Void
            && orderRefunds.Any(item => item.Id != refund.Id
                && item.RefundType == LexwareRefundType.Full
                && item.Status == LexwareRefundStatus.Created))
        {
            await SkipRefundAsync(refund, order, settings, "The order was voided after it had already been refunded completely in Lexware Office.");
            return (null, false);
        }

        decimal? amount = null;
        if (refund.RefundType == LexwareRefundType.Void)
        {
            // A void after refunds covers only the rest: gross 100 with 30 already created gives
            // 70, while 100 or more created skips the void. The gross falls back to the sum of the
            // items, then to 0. The row's amount is overwritten and saved with the next update.
            var refundedAmount = orderRefunds
                .Where(item => item.Id != refund.Id
                    && item.RefundType != LexwareRefundType.Void
                    && item.Status == LexwareRefundStatus.Created)
                .Sum(item => item.Amount);
            // With no created refunds the amount stays null and the builder gets null.
            if (refundedAmount > 0)
            {
                var remainingAmount = Math.Round((originalInvoice.TotalGrossAmount
                    ?? originalInvoice.VoucherItems?.Sum(item => item.Amount)
                    ?? 0M) - refundedAmount, 2, MidpointRounding.AwayFromZero);
                if (remainingAmount <= 0)
                {
                    await SkipRefundAsync(refund, order, settings, $"Lexware invoice {record.InvoiceNumber} was already refunded completely by the recorded order refunds.");
                    return (null, false);
                }

                amount = remainingAmount;
                refund.Amount = amount.Value;
            }
        }

        // The number is the 1-based position of this refund among the order's rows; a row not in
        // the list gives 0, which Math.Max raises to 1.
        var documentNumber = orderRefunds.Select(item => item.Id).ToList().IndexOf(refund.Id) + 1;
        var voucher = _invoiceBuilder.BuildCreditVoucher(order, originalInvoice, refund, Math.Max(1, documentNumber), amount);

        var details = new List<string>();
        string? createdVoucherId = null;
        // Any trace of an earlier attempt, such as an uncertain mark, attempts or an error, leads
        // to a search for an existing voucher with the same number and total before a new one is
        // created.
        if (refund.UncertainSinceUtc.HasValue || refund.Attempts > 0 || !string.IsNullOrWhiteSpace(refund.LastError))
        {
            var existingVoucher = await FindExistingCreditNoteAsync(
                connection,
                refund,
                voucherNumber: voucher.VoucherNumber,
                expectedTotal: voucher.TotalGrossAmount.GetValueOrDefault(),
                introduction: null,
                isVoucher: true);
            if (existingVoucher.StopRun)
            {
                await PostponeRefundAsync(refund, settings, existingVoucher.Error, existingVoucher.RetryAtUtc);
                return (null, true);
            }

            if (!string.IsNullOrEmpty(existingVoucher.Error))
            {
                await FailRefundAsync(refund, order, settings, $"Could not verify a Lexware refund after the previous attempt ended unclearly. {existingVoucher.Error}", existingVoucher.Details, true);
                return (false, false);
            }

            // A match means the earlier attempt did create the voucher, so creation is skipped and
            // the match's id is used.
            createdVoucherId = existingVoucher.MatchId;
        }

        if (string.IsNullOrWhiteSpace(createdVoucherId))
        {
            // The uncertain mark is saved before the create call, so if it never returns, the next
            // attempt searches for an existing voucher instead of creating a second one.
            refund.UncertainSinceUtc = DateTime.UtcNow;
            await _orderSyncService.UpdateRefundAsync(refund);
            var creditVoucher = await _lexwareHttpClient.CreateVoucherAsync(connection, voucher);
            details.Add(creditVoucher.FormatDetails());
            if (!creditVoucher.IsSuccess || string.IsNullOrWhiteSpace(creditVoucher.Data?.Id))
            {
                // A success without an id is treated as uncertain too. Only a clear failure clears
                // the mark.
                var creditVoucherIsUncertain = creditVoucher.IsUncertain || creditVoucher.IsSuccess;
                if (!creditVoucherIsUncertain)
                    refund.UncertainSinceUtc = null;

                if (creditVoucher.IsConnectionProblem)
                {
                    await PostponeRefundAsync(refund, settings, creditVoucher.Error, creditVoucher.RetryAtUtc);
                    return (null, true);
                }

                var message = !creditVoucher.IsSuccess
                    ? creditVoucher.Error ?? "Lexware Office returned an unexpected response."
                    : "Lexware Office returned an unexpected response.";

                await FailRefundAsync(
                    refund,
                    order,
                    settings,
                    message + (creditVoucherIsUncertain ? " Lexware may have processed the request." : string.Empty),
                    string.Join(Environment.NewLine + Environment.NewLine, details),
                    true);
                return (false, false);
            }

            createdVoucherId = creditVoucher.Data.Id;
        }

        // Ids are cut to their maximum lengths. The status is set to Open, IsLinked to false, and
        // the row keeps the organization the voucher was sent to.
        refund.CreditNoteId = CommonHelper.EnsureMaximumLength(createdVoucherId, LexwareOfficeDefaults.MaxIdLength);
        refund.CreditNoteNumber = CommonHelper.EnsureMaximumLength(voucher.VoucherNumber, LexwareOfficeDefaults.MaxVoucherNumberLength);
        refund.CreditNoteStatus = "Open";
        refund.IsLinked = false;
        refund.OrganizationId = connection.OrganizationId;
        await _orderSyncService.UpdateRefundAsync(refund);

        // A void sets the order's row to Voided, which SendRefundAsync later turns into a skip for
        // further refunds of the order.
        if (refund.RefundType == LexwareRefundType.Void)
        {
            record.Status = LexwareSyncStatus.Voided;
            await _orderSyncService.UpdateAsync(record);
        }

        await CompleteRefundAsync(
            refund,
            order,
            settings,
            $"{DescribeRefund(refund, order)} created Lexware credit voucher {refund.CreditNoteNumber} for {voucher.TotalGrossAmount:C}.",
            string.Join(Environment.NewLine + Environment.NewLine, details));
        return (true, false);
    }

    protected virtual async Task<(bool? Success, bool StopRun)> SendRefundAsync(LexwareRefundSync refund, LexwareOfficeSettings settings, LexwareConnection connection, UploadSource source)
    {
        // A missing order skips the refund with no order, so no order note can be added.
        var order = await _orderService.GetOrderByIdAsync(refund.OrderId);
        if (order == null)
        {
            await SkipRefundAsync(refund, null, settings, "The refund was skipped because the order no longer exists.");
            return (null, false);
        }

        var record = await _orderSyncService.GetByOrderIdAsync(refund.OrderId);
        // A refund that already has a credit note id is finished before any status or setting
        // check.
        if (record != null && !string.IsNullOrWhiteSpace(refund.CreditNoteId))
            return await CompleteKnownCreditNoteAsync(refund, record, order, settings, connection);

        if (record == null || string.IsNullOrWhiteSpace(record.InvoiceId) || record.Status != LexwareSyncStatus.Uploaded)
        {
            // When the original upload is pending or failed, the refund waits 10 minutes without
            // counting an attempt. With no row or any other status, the refund is skipped.
            if (record != null && (record.Status == LexwareSyncStatus.Pending || record.Status == LexwareSyncStatus.Failed))
            {
                refund.LastError = "The original order has not been uploaded to Lexware Office successfully yet.";
                refund.NextAttemptOnUtc = DateTime.UtcNow.AddMinutes(10);
                await _orderSyncService.UpdateRefundAsync(refund);
                return (null, false);
            }

            await SkipRefundAsync(refund, order, settings, record?.Status == LexwareSyncStatus.Voided ? "Lexware sales record was already voided." : "Lexware sales record not found.");
            return (null, false);
        }
        // Manual runs ignore the disabled refund and void settings; other sources skip the refund.
        if ((refund.RefundType == LexwareRefundType.Void ? !settings.VoidCancelledOrders : !settings.SyncRefunds)
            && source != UploadSource.Manual)
        {
            await SkipRefundAsync(
                refund,
                order,
                settings,
                refund.RefundType == LexwareRefundType.Void
                    ? "Cancelled order documentation is disabled in the plugin settings."
                    : "Refund documentation is disabled in the plugin settings.");
            return (null, false);
        }

        // The organization check applies only when both ids are known and they differ, ignoring
        // case.
        if (!string.IsNullOrWhiteSpace(record.OrganizationId)
            && !string.IsNullOrWhiteSpace(connection.OrganizationId)
            && !string.Equals(record.OrganizationId, connection.OrganizationId, StringComparison.InvariantCultureIgnoreCase))
        {
            await SkipRefundAsync(refund, order, settings, $"The refund for Lexware invoice {record.InvoiceNumber} was skipped by domain restriction.");
            return (null, false);
        }

        // The full list of the order's refunds is loaded once and passed to either sender, for
        // numbering and for the void checks.
        var orderRefunds = await _orderSyncService.GetRefundsByOrderIdAsync(order.Id);
        if (record.DocumentType == DocumentType.SalesVoucher)
            return await SendCreditVoucherAsync(refund, record, order, settings, connection, orderRefunds);
        return await SendCreditNoteAsync(refund, record, order, settings, connection, orderRefunds);
    }
}

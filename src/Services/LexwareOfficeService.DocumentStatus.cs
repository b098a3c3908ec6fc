using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Implements the sync logic for Lexware Office (business logic in the service class).
/// </summary>
public partial class LexwareOfficeService : ILexwareOfficeService
{
    #region Fields

    /// <summary>
    /// Serializes runs per store within the process so two cycles can't upload the same order twice.
    /// </summary>
    private static readonly ConcurrentDictionary<int, SemaphoreSlim> StoreSyncLocks = new();

    /// <summary>
    /// Real incoming payments (anything else - voucher status updates, corrections, refunds, credit notes - must not mark an order as paid).
    /// </summary>
    protected static readonly HashSet<string> RealPaymentItemTypes = new(StringComparer.InvariantCultureIgnoreCase)
    {
        LexwarePaymentItemTypes.ManualPayment,
        LexwarePaymentItemTypes.DebitWithdrawal
    };

    protected class ContactOutcome
    {
        public string ContactId { get; set; }
        public string Error { get; set; }
        public string Details { get; set; }
        public bool StopRun { get; set; }
        public DateTime? RetryAtUtc { get; set; }
        public string CacheKey { get; set; }
    }

    protected partial class DocumentLookup
    {
        public string MatchId { get; set; }
        public string Error { get; set; }
        public string Details { get; set; }
        public bool StopRun { get; set; }
        public DateTime? RetryAtUtc { get; set; }

        public DocumentLookup Fail<TResult>(LexwareResponse<TResult> response)
        {
            Error = response.Error;
            Details = response.FormatDetails();
            StopRun = response.IsConnectionProblem;
            RetryAtUtc = response.RetryAtUtc;
            return this;
        }
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Keeps only letters and digits of a value and converts it to upper case.
    /// </summary>
    internal static string NormalizeKey(string value)
    {
        return new string((value ?? string.Empty).Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
    }

    /// <summary>
    /// Parses a date in the exact format used by the API.
    /// </summary>
    internal static bool TryParseDate(string value, out DateTime date)
    {
        return DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Marks an order as paid in nopCommerce once its invoice shows a real incoming payment.
    /// </summary>
    /// <param name="record">The sync record (the marker prevents repeated attempts)</param>
    /// <param name="settings">Plugin settings</param>
    /// <param name="connection">Connection to the Lexware Office API</param>
    /// <returns><c>true</c> when the order was just marked as paid</returns>
    protected virtual async Task<bool> TryMarkOrderPaidAsync(LexwareOrderSync record, LexwareOfficeSettings settings,
        LexwareConnection connection)
    {
        if (!settings.MarkOrdersPaid || record.MarkedPaidOnUtc != null)
            return false;

        var order = await _orderService.GetOrderByIdAsync(record.OrderId);
        if (order == null || order.Deleted
                          || (order.PaymentStatus != PaymentStatus.Pending && order.PaymentStatus != PaymentStatus.Authorized)
                          || !_orderProcessingService.CanMarkOrderAsPaid(order))
            return false;

        var paymentResponse = await _lexwareHttpClient.GetPaymentAsync(connection, record.InvoiceId);
        if (!paymentResponse.IsSuccess)
        {
            await _logService.LogAsync(settings, record.StoreId, LexwareLogType.Webhook, LexwareLogLevel.Information,
                $"Payment lookup for invoice {record.InvoiceNumber} (order #{order.CustomOrderNumber}) failed: {paymentResponse.Error}",
                paymentResponse.FormatDetails(), order.Id);
            return false;
        }

        var paymentItems = paymentResponse.Data?.PaymentItems ?? new List<LexwarePaymentItem>();
        var hasRealPayment = paymentItems.Any(item => RealPaymentItemTypes.Contains(item.PaymentItemType ?? string.Empty));
        var writtenOff = paymentItems.Any(item => string.Equals(item.PaymentItemType, LexwarePaymentItemTypes.FullChargeOff, StringComparison.InvariantCultureIgnoreCase));

        if (!hasRealPayment || writtenOff)
        {
            if (writtenOff)
            {
                record.MarkedPaidOnUtc = DateTime.UtcNow;
                await _orderSyncService.UpdateAsync(record);
            }

            await _logService.LogAsync(settings, record.StoreId, LexwareLogType.Webhook, LexwareLogLevel.Information,
                writtenOff
                    ? $"Invoice {record.InvoiceNumber} for order #{order.CustomOrderNumber} was written off in Lexware Office - not marking the order as paid."
                    : $"Invoice {record.InvoiceNumber} for order #{order.CustomOrderNumber} is marked as paid via voucher status only - waiting for a payment in Lexware Office.",
                paymentResponse.FormatDetails(), order.Id);
            return false;
        }

        await _orderProcessingService.MarkOrderAsPaidAsync(order);

        record.MarkedPaidOnUtc = DateTime.UtcNow;
        await _orderSyncService.UpdateAsync(record);

        var paidDate = LexwareHttpClient.ParseDateTime(paymentResponse.Data?.PaidDate);
        await _logService.LogAsync(settings, record.StoreId, LexwareLogType.Webhook, LexwareLogLevel.Verbose,
            $"Order #{order.CustomOrderNumber} marked as paid from invoice {record.InvoiceNumber}{(paidDate == null ? string.Empty : $" (paid on {paidDate:yyyy-MM-dd})")}.",
            paymentResponse.FormatDetails(), order.Id);

        await AddOrderNoteAsync(order.Id, $"Lexware Office: invoice {record.InvoiceNumber} was paid (detected via API).");
        return true;
    }

    /// <summary>
    /// Picks up paid invoices that were not yet marked as paid (a previous attempt may have failed).
    /// </summary>
    protected virtual async Task<int> RetryMarkOrdersPaidAsync(int storeId, LexwareOfficeSettings settings, LexwareConnection connection)
    {
        if (!settings.MarkOrdersPaid)
            return 0;

        var markedPaid = 0;
        var stalePaidOn = DateTime.UtcNow.AddDays(-LexwareOfficeDefaults.MarkPaidRetryDays);

        foreach (var record in await _orderSyncService.GetPaidNotMarkedAsync(storeId, stalePaidOn, LexwareOfficeDefaults.MarkPaidRetryBatchSize))
        {
            if (await TryMarkOrderPaidAsync(record, settings, connection))
                markedPaid++;
        }

        return markedPaid;
    }

    /// <summary>
    /// Applies a new lifecycle state to a sync record (and triggers reactions on transitions).
    /// </summary>
    /// <param name="record">The sync record</param>
    /// <param name="voucherStatus">voucherStatus value from the API</param>
    /// <param name="voucherNumber">voucherNumber from the API</param>
    /// <param name="total">totalGrossAmount from the API</param>
    /// <param name="paidDate">paidDate from the API (when known)</param>
    /// <param name="settings">Plugin settings</param>
    /// <param name="connection">Connection to the Lexware Office API</param>
    /// <returns>A value indicating whether the invoice document changed, and whether the order was just marked as paid</returns>
    protected virtual async Task<(bool Changed, bool MarkedPaid)> ApplyDocumentStatusAsync(
        LexwareOrderSync record,
        string voucherStatus,
        string voucherNumber,
        decimal? total,
        DateTime? paidDate,
        LexwareOfficeSettings settings,
        LexwareConnection connection)
    {
        if (string.IsNullOrWhiteSpace(voucherStatus))
            return (false, false);

        var oldStatus = record.InvoiceStatus;
        var oldPaymentStatus = record.PaymentStatus;
        var changed = !string.Equals(oldStatus, voucherStatus, StringComparison.InvariantCultureIgnoreCase)
                      || (!string.IsNullOrWhiteSpace(voucherNumber)
                          && !string.Equals(record.InvoiceNumber, voucherNumber, StringComparison.InvariantCulture))
                      || (total.HasValue && total.Value != record.InvoiceTotal);

        if (!changed)
        {
            // Retry a deferred paid transition from a previous attempt.
            var markedPaidRetry = record.PaymentStatus == LexwarePaymentStatus.Paid
                                  && await TryMarkOrderPaidAsync(record, settings, connection);
            return (false, markedPaidRetry);
        }

        record.InvoiceStatus = voucherStatus;

        if (!string.IsNullOrWhiteSpace(voucherNumber))
            record.InvoiceNumber = CommonHelper.EnsureMaximumLength(voucherNumber, 100);

        if (total.HasValue)
            record.InvoiceTotal = total.Value;

        record.PaymentStatus = ToPaymentStatus(voucherStatus);

        if (record.PaymentStatus == LexwarePaymentStatus.Paid && oldPaymentStatus != LexwarePaymentStatus.Paid)
            record.PaidOnUtc = paidDate ?? DateTime.UtcNow;

        // Invoice was finalized waiting for a document transfer that was never attempted.
        var finalized = string.Equals(oldStatus, LexwareVoucherStatuses.Draft, StringComparison.InvariantCultureIgnoreCase)
                        && !string.Equals(voucherStatus, LexwareVoucherStatuses.Draft, StringComparison.InvariantCultureIgnoreCase);
        if (finalized && record.DocumentType == DocumentType.Invoice
                      && record.DocumentStatus == LexwareDocumentStatus.NotApplicable
                      && (settings.SendInvoiceEmail || settings.AddInvoiceToOrderNotes))
        {
            record.DocumentStatus = LexwareDocumentStatus.Pending;
        }

        await _orderSyncService.UpdateAsync(record);

        if (finalized)
        {
            await RequeueSkippedRefundsAsync(record.OrderId);
            await _logService.LogAsync(settings, record.StoreId, LexwareLogType.Webhook, LexwareLogLevel.Verbose,
                $"Order #{record.OrderId}: Lexware Office invoice {record.InvoiceNumber} was finalized.", null, record.OrderId);
        }

        if (record.PaymentStatus == LexwarePaymentStatus.Voided && oldPaymentStatus != LexwarePaymentStatus.Voided)
        {
            await _logService.LogAsync(settings, record.StoreId, LexwareLogType.Webhook, LexwareLogLevel.Information,
                $"Lexware Office invoice {record.InvoiceNumber} for order #{record.OrderId} was voided.", null, record.OrderId);
        }

        var markedPaid = record.PaymentStatus == LexwarePaymentStatus.Paid
                         && await TryMarkOrderPaidAsync(record, settings, connection);

        return (true, markedPaid);
    }

    /// <summary>
    /// Synchronizes the Lexware Office invoice status to the nopCommerce order manually (e.g. after changing the invoice in Lexware Office).
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <returns>The current sync record, and a message when the status couldn't be re-checked; otherwise <c>null</c> as message</returns>
    public virtual async Task<(LexwareOrderSync Sync, string Info)> RefreshStatusManuallyAsync(int orderId)
    {
        var record = await _orderSyncService.GetByOrderIdAsync(orderId);
        if (record == null || string.IsNullOrWhiteSpace(record.InvoiceId))
            return (record, "No Lexware Office invoice for this order - nothing to check");

        var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(record.StoreId);
        if (string.IsNullOrWhiteSpace(settings.ApiKey))
            return (record, "Plugin isn't configured");

        var connection = CreateConnection(settings, record.StoreId);

        string voucherStatus;
        string voucherNumber;
        decimal? total;
        if (record.DocumentType == DocumentType.SalesVoucher)
        {
            var voucherResponse = await _lexwareHttpClient.GetVoucherAsync(connection, record.InvoiceId);
            if (!voucherResponse.IsSuccess || voucherResponse.Data == null)
                return (record, voucherResponse.Error ?? "Couldn't read the document from Lexware Office");

            voucherStatus = voucherResponse.Data.VoucherStatus;
            voucherNumber = voucherResponse.Data.VoucherNumber;
            total = voucherResponse.Data.TotalGrossAmount;
        }
        else
        {
            var response = await _lexwareHttpClient.GetInvoiceAsync(connection, record.InvoiceId);
            if (!response.IsSuccess || response.Data == null)
                return (record, response.Error ?? "Couldn't read the invoice from Lexware Office");

            voucherStatus = response.Data.VoucherStatus;
            voucherNumber = response.Data.VoucherNumber;
            total = response.Data.TotalPrice?.TotalGrossAmount;
        }

        await ApplyDocumentStatusAsync(record, voucherStatus, voucherNumber, total, null, settings, connection);

        return (record, null);
    }

    #endregion
}

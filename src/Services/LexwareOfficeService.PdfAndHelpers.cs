/*
 * Serves invoice and credit-note PDFs for orders and refunds, and holds static helpers used by the
 * upload and refund code: export blockers, voucher-status mapping, retry scheduling, result
 * factories, contact e-mail matching and text hashing. Both PDF methods first read the local sync
 * row and check its document type. Invoices are then handed to an overload that takes the row and
 * a connection. Credit notes are served from a file cache when present; otherwise they are
 * downloaded through the Lexware HTTP client and written to that cache. Failures come back as a
 * null byte array plus a message instead of an exception.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;
using Nop.Core.Domain.Orders;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public partial class LexwareOfficeService : ILexwareOfficeService
{
    /// <summary>
    /// The result holds either bytes and a file name, or an error. It fails without any API call
    /// when the order has no row or no invoice id, when the row is not an invoice, or when the
    /// store's settings have no API key.
    /// </summary>
    public virtual async Task<(byte[] Bytes, string FileName, string Error)> GetInvoicePdfAsync(int orderId)
    {
        var record = await _orderSyncService.GetByOrderIdAsync(orderId);
        if (record == null || string.IsNullOrWhiteSpace(record.InvoiceId))
            return (null, null, Str.a("", 57795));

        if (record.DocumentType != DocumentType.Invoice)
            return (null, null, Str.a("", 59857));

        var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(record.StoreId);
        if (string.IsNullOrWhiteSpace(settings.ApiKey))
            return (null, null, Str.a("", 63685));

        // Only content, file name, error and the conflict flag are taken from the overload's
        // seven-part result. A conflict replaces any error the overload returned with a fixed
        // message.
        var (content, _, fileName, errorMessage, _, _, isConflict) = await GetInvoicePdfAsync(record, CreateConnection(settings, record.StoreId));
        if (isConflict)
            return (null, null, Str.a("", 58991));

        return (content, fileName, errorMessage);
    }

    public virtual async Task<(byte[] Bytes, string FileName, string Error)> GetCreditNotePdfAsync(int refundId)
    {
        var refund = await _orderSyncService.GetRefundByIdAsync(refundId);
        if (refund == null || string.IsNullOrWhiteSpace(refund.CreditNoteId))
            return (null, null, Str.a("", 61754));

        var record = await _orderSyncService.GetByOrderIdAsync(refund.OrderId);
        // The row may be null here; the null-conditional makes the comparison false, so only a row
        // known to be a sales voucher refuses the download.
        if (record?.DocumentType == DocumentType.SalesVoucher)
            return (null, null, Str.a("", 59013));

        var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(refund.StoreId);
        var fileName = GetPdfFileName(Str.a("", 59521), refund.CreditNoteNumber, refund.OrderId);
        var path = GetPdfPath(refund.CreditNoteId, fileName);
        // A cached file for this credit note id and file name is returned without contacting the
        // API. The PDF therefore stays as it was first downloaded.
        if (_nopFileProvider.FileExists(path))
        {
            var cached = await _nopFileProvider.ReadAllBytesAsync(path);
            return (cached, fileName, null);
        }

        var connection = CreateConnection(settings, refund.StoreId);
        var (download, content, _) = await _lexwareHttpClient.DownloadCreditNotePdfAsync(connection, refund.CreditNoteId);
        // Missing or empty content counts as a failure even when the download reports success. A
        // fixed message is used when the client gives no error.
        if (!download.IsSuccess || content == null || content.Length == 0)
            return (null, null, download.Error ?? Str.a("", 58231));

        await _nopFileProvider.WriteAllBytesAsync(path, content);
        return (content, fileName, null);
    }

    protected static string GetOrderNumber(Order order, LexwareOrderSync record)
    {
        // Falls back to a prefix plus the row's order id when the order or its custom number is
        // null; with a null row as well, only the prefix remains.
        return order?.CustomOrderNumber ?? $"{Str.a("", 58869)}{record?.OrderId}";
    }

    protected static DateTime GetPostponeUntilUtc(DateTime? retryAtUtc)
    {
        // Example: a retry time 5 minutes ahead gives that time plus 1 minute; a null or past
        // retry time gives now plus 30 minutes.
        return retryAtUtc.HasValue && retryAtUtc.Value > DateTime.UtcNow ? retryAtUtc.Value.AddMinutes(1.0) : DateTime.UtcNow.AddMinutes(30.0);
    }

    protected static bool IsShipped(Order order)
    {
        // Delivered orders count as shipped too, so the shipped trigger stays satisfied after
        // delivery.
        return order.ShippingStatus == Nop.Core.Domain.Shipping.ShippingStatus.Shipped || order.ShippingStatus == Nop.Core.Domain.Shipping.ShippingStatus.Delivered;
    }

    /// <summary>
    /// Matching is case-insensitive through ToLowerInvariant. Two texts map to Paid, one to Voided
    /// and four to Open; null and any other text give None.
    /// </summary>
    public static LexwarePaymentStatus ToPaymentStatus(string voucherStatus)
    {
        var lowerInvariant = voucherStatus?.ToLowerInvariant();
        if (lowerInvariant == null)
            return LexwarePaymentStatus.None;

        if (lowerInvariant == Str.a("", 57920) || lowerInvariant == Str.a("", 60109))
            return LexwarePaymentStatus.Paid;

        if (lowerInvariant == Str.a("", 58549))
            return LexwarePaymentStatus.Voided;

        if (lowerInvariant == Str.a("", 58386) || lowerInvariant == Str.a("", 62698) || lowerInvariant == Str.a("", 59535) || lowerInvariant == Str.a("", 59335))
            return LexwarePaymentStatus.Open;

        return LexwarePaymentStatus.None;
    }

    /// <summary>
    /// Returns null when export is allowed, otherwise the reason. The first four checks block every
    /// source, while manual and bulk uploads skip the payment-method, zero-total and trigger
    /// checks.
    /// </summary>
    protected static string GetExportBlocker(Order order, LexwareOfficeSettings settings, UploadSource source)
    {
        if (order is null || order.Deleted)
            return Str.a("", 62519);

        if (order.OrderStatus == OrderStatus.Cancelled)
            return Str.a("", 61633) + order.CustomOrderNumber + Str.a("", 61379);

        if (order.PaymentStatus == Nop.Core.Domain.Payments.PaymentStatus.Refunded)
            return Str.a("", 61633) + order.CustomOrderNumber + Str.a("", 59031);

        if (order.PaymentStatus == Nop.Core.Domain.Payments.PaymentStatus.Voided)
            return Str.a("", 61633) + order.CustomOrderNumber + Str.a("", 57933);

        var isManualOrBulk = source == UploadSource.Manual || source == UploadSource.Bulk;
        if (isManualOrBulk)
            return null;

        // The setting is a comma list with entries trimmed and empty ones dropped; " X, ,Y"
        // becomes X and Y, compared with the order's method ignoring case.
        var excluded = (settings.ExcludedPaymentMethods ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (!string.IsNullOrWhiteSpace(order.PaymentMethodSystemName) && Enumerable.Contains(excluded, order.PaymentMethodSystemName, StringComparer.InvariantCultureIgnoreCase))
            return Str.a("", 58770) + order.PaymentMethodSystemName + Str.a("", 63208);

        // Only a total of exactly zero is skipped, and only when the setting is on.
        if (settings.SkipZeroTotalOrders && order.OrderTotal == decimal.Zero)
            return Str.a("", 60452);

        // Each trigger blocks only while its own condition is unmet; any other trigger value
        // allows export.
        return settings.ExportTrigger switch
        {
            ExportTrigger.OrderPaid when !LexwareInvoiceBuilder.IsPaid(order) => Str.a("", 61633) + order.CustomOrderNumber + Str.a("", 59268) + order.PaymentStatus + Str.a("", 62746),
            ExportTrigger.OrderShipped when !IsShipped(order) => Str.a("", 61633) + order.CustomOrderNumber + Str.a("", 59325) + order.ShippingStatus + Str.a("", 62994),
            ExportTrigger.OrderCompleted when order.OrderStatus != OrderStatus.Complete => Str.a("", 61633) + order.CustomOrderNumber + Str.a("", 59454) + order.OrderStatus + Str.a("", 59337),
            _ => null
        };
    }

    /// <summary>
    /// Returns true when retrying should stop. Attempts is increased before the comparison, so with
    /// a maximum of 3 the third failure stops; a setting below 1 counts as 1. Otherwise the delay
    /// is RetryDelays[Attempts − 1], clamped to the last entry for higher counts.
    /// </summary>
    protected static bool RegisterFailedAttempt(LexwareOrderSync record, LexwareOfficeSettings settings, string error, bool retryable)
    {
        var maxAttempts = Math.Max(1, settings.MaxUploadAttempts);
        record.Attempts++;
        record.LastError = CommonHelper.EnsureMaximumLength(error, 4000);
        if (!retryable || record.Attempts >= maxAttempts)
        {
            record.NextAttemptOnUtc = null;
            return true;
        }

        var retryDelays = LexwareOfficeDefaults.RetryDelays;
        record.NextAttemptOnUtc = DateTime.UtcNow.Add(retryDelays[Math.Min(record.Attempts, retryDelays.Length) - 1]);
        return false;
    }

    /// <summary>
    /// Rebuilds an AlreadyUploaded result from the values stored on the row, without any API call.
    /// </summary>
    protected static LexwareUploadResult GetExistingResult(LexwareOrderSync record)
    {
        return new LexwareUploadResult
        {
            Outcome = LexwareUploadResult.UploadOutcome.AlreadyUploaded,
            InvoiceId = record.InvoiceId,
            InvoiceNumber = record.InvoiceNumber,
            InvoiceStatus = record.InvoiceStatus,
            InvoiceTotal = record.InvoiceTotal,
            ContactId = record.ContactId
        };
    }

    /// <summary>
    /// Failures made here are always marked as not retryable.
    /// </summary>
    protected static LexwareUploadResult ErrorResult(string message)
    {
        return new LexwareUploadResult
        {
            Outcome = LexwareUploadResult.UploadOutcome.Failed,
            ErrorMessage = message,
            Retryable = false
        };
    }

    /// <summary>
    /// Matches the address ignoring case across the four e-mail lists and all contact-person
    /// addresses; null lists are skipped.
    /// </summary>
    protected static bool HasEmail(LexwareContact contact, string email)
    {
        return ContainsEmail(contact.EmailAddresses?.Business)
            || ContainsEmail(contact.EmailAddresses?.Office)
            || ContainsEmail(contact.EmailAddresses?.Private)
            || ContainsEmail(contact.EmailAddresses?.Other)
            || ContainsEmail(contact.Company?.ContactPersons?.Select((LexwareContactPerson person) => person.EmailAddress));

        bool ContainsEmail(IEnumerable<string> addresses)
        {
            return addresses != null && addresses.Any(address => string.Equals(address, email, StringComparison.OrdinalIgnoreCase));
        }
    }

    protected static string NormalizeText(string text)
    {
        // Collapses whitespace: decodes HTML entities, splits on whitespace (the empty separator
        // array) and drops empty pieces. It then joins the pieces with one separator, so "  a \n b
        // " gives a and b joined once. Null gives an empty string.
        return string.Join(Str.a("", 57846), WebUtility.HtmlDecode(text ?? string.Empty).Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries));
    }

    protected static string GetTextHash(string introduction, string remark)
    {
        // Because both texts are normalized first, texts that differ only in spacing or HTML
        // entities give the same uppercase hex SHA-256.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(NormalizeText(introduction) + Str.a("", 63724) + NormalizeText(remark))));
    }
}

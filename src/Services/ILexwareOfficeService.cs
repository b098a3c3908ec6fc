/*
 * Declares the operations that connect plugin settings, stored sync rows and the remote accounting
 * API. They cover configuration and connection checks, reference data for the settings page, and
 * export of orders as invoices and refunds as credit notes. Export is reached three ways: a
 * background run over a store's pending rows, manual buttons per order or refund, and order
 * lifecycle events. Most members return a tuple pairing the result with an error or info text
 * instead of a bare value.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core.Domain.Orders;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Orchestrates the Lexware Office uploader: connection testing, reference data,
/// and order export (build + POST).
/// </summary>
public interface ILexwareOfficeService
{
    /// <summary>
    /// Takes an already loaded settings object, so callers load the store's settings first.
    /// </summary>
    bool IsEnabledAndConfigured(LexwareOfficeSettings settings);
    bool IsConnected(LexwareOfficeSettings settings);
    /// <summary>
    /// Takes the store id as well as its settings, so each connection belongs to one store.
    /// </summary>
    LexwareConnection CreateConnection(LexwareOfficeSettings settings, int storeId);

    /// <summary>
    /// Takes a store scope rather than settings, and returns the remote profile on success or an
    /// error message.
    /// </summary>
    Task<(LexwareProfile Profile, string ErrorMessage)> TestConnectionAsync(int storeScope);
    Task<(bool Success, string ErrorText)> DisconnectAsync(int storeScope);

    /// <summary>
    /// The reference-data calls need settings plus a store id and return an empty-or-filled list
    /// together with an error text.
    /// </summary>
    Task<(IList<LexwarePrintLayout> Layouts, string ErrorMessage)> GetPrintLayoutsAsync(LexwareOfficeSettings settings, int storeId);
    Task<(IList<LexwarePostingCategory> Categories, string ErrorMessage)> GetPostingCategoriesAsync(LexwareOfficeSettings settings, int storeId);
    /// <summary>
    /// Unlike the two calls above, it returns no error text, only a string-to-string dictionary.
    /// </summary>
    Task<IDictionary<string, string>> GetCountryClassificationsAsync(LexwareOfficeSettings settings, int storeId);

    Task ClearCacheAsync();

    /// <summary>Background run. <paramref name="storeId"/> NULL = all stores with enabled export;
    /// a store id runs only that store.</summary>
    Task<LexwareRunResult> ExportOrdersAsync(int? storeId = null, bool waitForRun = false);

    /// <summary>Manual button: exports just this order and returns the row with the upload result.</summary>
    Task<(LexwareOrderSync Sync, LexwareUploadResult Result)> ExportOrderManuallyAsync(int orderId);

    /// <summary>Queues the given orders. Returns (queued, skipped).</summary>
    Task<(int Queued, int Skipped)> QueueOrdersAsync(IList<int> orderIds, UploadSource source);

    /// <summary>Bulk backlog queueing of orders created within the given window. Returns (queued, skipped).</summary>
    Task<(int Queued, int Skipped)> QueueMissingOrdersAsync(int? storeId, DateTime createdFromUtc, DateTime createdToUtc);

    /// <summary>Manual button: pulls the current Lexware status. Returns (sync, info message).</summary>
    Task<(LexwareOrderSync Sync, string Info)> RefreshStatusManuallyAsync(int orderId);

    /// <summary>Orchestration for order events: placed / paid / shipped / completed.</summary>
    Task HandleOrderPlacedAsync(Order order);
    /// <summary>
    /// The paid, shipped and completed handlers take only the order, so any state they need comes
    /// from its sync row.
    /// </summary>
    Task HandleOrderPaidAsync(Order order);
    Task HandleOrderShippedAsync(Order order);
    Task HandleOrderCompletedAsync(Order order);

    // --- Creditnotes (Refunds) ---
    /// <summary>Manual button: sends the refund as a credit note.</summary>
    Task<(LexwareRefundSync Refund, string Error)> SendRefundManuallyAsync(int refundId);
    /// <summary>
    /// Takes the refunded amount apart from the order, so each call handles one refund amount.
    /// </summary>
    Task HandleOrderRefundedAsync(Order order, decimal amount);
    /// <summary>
    /// Cancellation gets its own handler beside refunds and takes only the order.
    /// </summary>
    Task HandleOrderCancelledAsync(Order order);

    // --- Invoice PDF ---
    /// <summary>Manual button: invoice PDF download → (bytes, fileName, error).</summary>
    Task<(byte[] Bytes, string FileName, string Error)> GetInvoicePdfAsync(int orderId);
    /// <summary>Creditnote PDF download for a refund row.</summary>
    Task<(byte[] Bytes, string FileName, string Error)> GetCreditNotePdfAsync(int refundId);

    /// <summary>Manual button ("Send voucher") for the order's document.</summary>
    Task<(LexwareOrderSync Sync, string Error)> SendDocumentManuallyAsync(int orderId);
}

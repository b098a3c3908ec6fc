/*
 * Declares storage for two row kinds: one sync row per order and refund rows tied to orders. Each
 * kind can be looked up by row id, by order id and, in batches, by its remote invoice or
 * credit-note id. The due queries take a store, a point in time and a batch size. This lets a run
 * process one store's pending work in limited slices.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;
using Nop.Core.Domain.Orders;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Persistence of the Lexware Office sync rows for orders and refunds.
/// </summary>
public interface ILexwareOrderSyncService
{
    // --- Queries ---
    Task<LexwareOrderSync> GetByOrderIdAsync(int orderId);

    /// <summary>Batch lookup for grid rows (fewer round trips than per-row GetByOrderIdAsync).</summary>
    Task<IList<LexwareOrderSync>> GetByOrderIdsAsync(int[] orderIds);
    /// <summary>
    /// Batch lookup by the remote invoice ids stored on the rows.
    /// </summary>
    Task<IList<LexwareOrderSync>> GetByInvoiceIdsAsync(string[] invoiceIds);
    Task<LexwareOrderSync> GetByIdAsync(int id);

    /// <summary>Persists an edited row.</summary>
    Task UpdateAsync(LexwareOrderSync record);
    /// <summary>
    /// With the default page 0 and a page size of int.MaxValue, one page holds every matching row.
    /// </summary>
    Task<IPagedList<LexwareOrderSync>> SearchAsync(
        int? storeId = null,
        int? statusId = null,
        int? paymentStatusId = null,
        int? orderId = null,
        string invoiceText = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue);
    /// <summary>
    /// Judges due rows against the caller's utcNow, and batchSize bounds the number of rows
    /// requested per call.
    /// </summary>
    Task<IList<LexwareOrderSync>> GetDueAsync(int storeId, DateTime utcNow, int batchSize);

    /// <summary>Due document work.</summary>
    Task<IList<LexwareOrderSync>> GetDueDocumentsAsync(int storeId, DateTime utcNow, int batchSize);
    /// <summary>
    /// Takes a lower bound on the paid time instead of the current time.
    /// </summary>
    Task<IList<LexwareOrderSync>> GetPaidNotMarkedAsync(int storeId, DateTime paidFromUtc, int batchSize);

    // --- Manual / queueing ---
    /// <summary>Finds or creates the row for the order.</summary>
    Task<LexwareOrderSync> GetOrCreateAsync(Order order, LexwareSyncStatus initialStatus, UploadSource source);

    // --- Creditnotes ---
    Task<IList<LexwareRefundSync>> GetRefundsByOrderIdAsync(int orderId);
    /// <summary>
    /// The refund queries mirror the order-row queries: batch by order ids, batch by remote
    /// credit-note ids, and a due query per store.
    /// </summary>
    Task<IList<LexwareRefundSync>> GetRefundsByOrderIdsAsync(int[] orderIds);
    Task<IList<LexwareRefundSync>> GetRefundsByCreditNoteIdsAsync(string[] creditNoteIds);
    Task<LexwareRefundSync> GetRefundByIdAsync(int id);
    Task InsertRefundAsync(LexwareRefundSync refund);
    Task UpdateRefundAsync(LexwareRefundSync refund);
    Task<IList<LexwareRefundSync>> GetDueRefundsAsync(int storeId, DateTime utcNow, int batchSize);
}

using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Data;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Represents the persistence of the Lexware Office sync rows for orders and refunds
/// </summary>
public class LexwareOrderSyncService : ILexwareOrderSyncService
{
    #region Fields

    private readonly IRepository<LexwareOrderSync> _orderSyncRepository;
    private readonly IRepository<LexwareRefundSync> _refundSyncRepository;

    #endregion

    #region Ctor

    public LexwareOrderSyncService(IRepository<LexwareOrderSync> orderSyncRepository,
        IRepository<LexwareRefundSync> refundSyncRepository)
    {
        _orderSyncRepository = orderSyncRepository;
        _refundSyncRepository = refundSyncRepository;
    }

    #endregion

    #region Methods

    #region Orders

    /// <summary>
    /// Gets the sync row of an order
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <returns>The sync row; null when the order has none</returns>
    public virtual async Task<LexwareOrderSync> GetByOrderIdAsync(int orderId)
    {
        var records = await _orderSyncRepository.GetAllAsync(query => query
            .Where(record => record.OrderId == orderId)
            .OrderBy(record => record.Id));

        return records.FirstOrDefault();
    }

    /// <summary>
    /// Gets the sync rows of orders
    /// </summary>
    /// <param name="orderIds">Order identifiers</param>
    /// <returns>The sync rows</returns>
    public virtual async Task<IList<LexwareOrderSync>> GetByOrderIdsAsync(int[] orderIds)
    {
        var ids = orderIds.ToList();

        return await _orderSyncRepository.GetAllAsync(query => query
            .Where(record => ids.Contains(record.OrderId)));
    }

    /// <summary>
    /// Gets the sync rows of Lexware documents
    /// </summary>
    /// <param name="invoiceIds">Lexware document identifiers</param>
    /// <returns>The sync rows</returns>
    public virtual async Task<IList<LexwareOrderSync>> GetByInvoiceIdsAsync(string[] invoiceIds)
    {
        var ids = invoiceIds.ToList();

        return await _orderSyncRepository.GetAllAsync(query => query
            .Where(record => record.InvoiceId != null && ids.Contains(record.InvoiceId)));
    }

    /// <summary>
    /// Gets a sync row
    /// </summary>
    /// <param name="id">Sync row identifier</param>
    /// <returns>The sync row</returns>
    public virtual async Task<LexwareOrderSync> GetByIdAsync(int id)
    {
        return await _orderSyncRepository.GetByIdAsync(id);
    }

    /// <summary>
    /// Updates a sync row and stamps the time of the update
    /// </summary>
    /// <param name="record">Sync row</param>
    public virtual async Task UpdateAsync(LexwareOrderSync record)
    {
        record.UpdatedOnUtc = DateTime.UtcNow;
        await _orderSyncRepository.UpdateAsync(record);
    }

    /// <summary>
    /// Searches the sync rows, newest rows first; a null filter matches every row
    /// </summary>
    /// <param name="storeId">Store identifier; null or 0 for all stores</param>
    /// <param name="statusId">Sync status identifier</param>
    /// <param name="paymentStatusId">Lexware payment status identifier</param>
    /// <param name="orderId">Order identifier; null or 0 for all orders</param>
    /// <param name="invoiceText">Text contained in the Lexware document number or identifier</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>One page of sync rows</returns>
    public virtual async Task<IPagedList<LexwareOrderSync>> SearchAsync(int? storeId = null,
        int? statusId = null,
        int? paymentStatusId = null,
        int? orderId = null,
        string invoiceText = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue)
    {
        return await _orderSyncRepository.GetAllPagedAsync(query =>
        {
            if (storeId > 0)
                query = query.Where(record => record.StoreId == storeId.Value);

            if (statusId.HasValue)
                query = query.Where(record => record.StatusId == statusId.Value);

            if (paymentStatusId.HasValue)
                query = query.Where(record => record.PaymentStatusId == paymentStatusId.Value);

            if (orderId > 0)
                query = query.Where(record => record.OrderId == orderId.Value);

            if (!string.IsNullOrWhiteSpace(invoiceText))
            {
                var text = invoiceText.Trim();
                query = query.Where(record => (record.InvoiceNumber != null && record.InvoiceNumber.Contains(text, StringComparison.InvariantCultureIgnoreCase))
                    || (record.InvoiceId != null && record.InvoiceId.Contains(text, StringComparison.InvariantCultureIgnoreCase)));
            }

            return query.OrderByDescending(record => record.Id);
        }, pageIndex, pageSize);
    }

    /// <summary>
    /// Gets the rows of a store whose upload is due: pending rows without a next attempt or whose next attempt has come
    /// </summary>
    /// <param name="storeId">Store identifier</param>
    /// <param name="utcNow">Current time (UTC)</param>
    /// <param name="batchSize">Maximum number of rows</param>
    /// <returns>The due rows, oldest first</returns>
    public virtual async Task<IList<LexwareOrderSync>> GetDueAsync(int storeId, DateTime utcNow, int batchSize)
    {
        var pendingId = (int)LexwareSyncStatus.Pending;

        return await _orderSyncRepository.GetAllPagedAsync(query => query
            .Where(record => record.StoreId == storeId
                && record.StatusId == pendingId
                && (record.NextAttemptOnUtc == null || record.NextAttemptOnUtc <= utcNow))
            .OrderBy(record => record.Id), 0, batchSize);
    }

    /// <summary>
    /// Gets the rows of a store whose invoice document is due: uploaded rows with a Lexware document whose document
    /// is waiting or failed before with a retry left, and whose next attempt has come
    /// </summary>
    /// <param name="storeId">Store identifier</param>
    /// <param name="utcNow">Current time (UTC)</param>
    /// <param name="batchSize">Maximum number of rows</param>
    /// <returns>The due rows, oldest first</returns>
    public virtual async Task<IList<LexwareOrderSync>> GetDueDocumentsAsync(int storeId, DateTime utcNow, int batchSize)
    {
        var uploadedId = (int)LexwareSyncStatus.Uploaded;
        var dueDocumentStatusIds = new List<int>
        {
            (int)LexwareDocumentStatus.Pending,
            (int)LexwareDocumentStatus.PendingOrder,
            (int)LexwareDocumentStatus.Caution
        };

        return await _orderSyncRepository.GetAllPagedAsync(query => query
            .Where(record => record.StoreId == storeId
                && record.StatusId == uploadedId
                && record.InvoiceId != null && record.InvoiceId != string.Empty
                && dueDocumentStatusIds.Contains(record.DocumentStatusId)
                && (record.NextAttemptOnUtc == null || record.NextAttemptOnUtc <= utcNow))
            .OrderBy(record => record.Id), 0, batchSize);
    }

    /// <summary>
    /// Gets the rows of a store whose Lexware document is paid but whose order was not marked as paid yet
    /// </summary>
    /// <param name="storeId">Store identifier</param>
    /// <param name="paidFromUtc">Lower bound of the paid time (UTC)</param>
    /// <param name="batchSize">Maximum number of rows</param>
    /// <returns>The rows, earliest paid first</returns>
    public virtual async Task<IList<LexwareOrderSync>> GetPaidNotMarkedAsync(int storeId, DateTime paidFromUtc, int batchSize)
    {
        var paidId = (int)LexwarePaymentStatus.Paid;

        return await _orderSyncRepository.GetAllPagedAsync(query => query
            .Where(record => record.StoreId == storeId
                && record.PaymentStatusId == paidId
                && record.MarkedPaidOnUtc == null
                && record.PaidOnUtc != null && record.PaidOnUtc >= paidFromUtc)
            .OrderBy(record => record.PaidOnUtc)
            .ThenBy(record => record.Id), 0, batchSize);
    }

    /// <summary>
    /// Finds or creates the sync row of an order
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="initialStatus">Status of a new row</param>
    /// <param name="source">Source of a new row</param>
    /// <returns>The sync row</returns>
    public virtual async Task<LexwareOrderSync> GetOrCreateAsync(Order order, LexwareSyncStatus initialStatus, UploadSource source)
    {
        var record = await GetByOrderIdAsync(order.Id);
        if (record is not null)
            return record;

        var now = DateTime.UtcNow;
        record = new LexwareOrderSync
        {
            OrderId = order.Id,
            StoreId = order.StoreId,
            Status = initialStatus,
            LastSource = source,
            CreatedOnUtc = now,
            UpdatedOnUtc = now
        };
        await _orderSyncRepository.InsertAsync(record);

        return record;
    }

    #endregion

    #region Refunds

    /// <summary>
    /// Gets the refund rows of an order
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <returns>The refund rows, oldest first</returns>
    public virtual async Task<IList<LexwareRefundSync>> GetRefundsByOrderIdAsync(int orderId)
    {
        return await _refundSyncRepository.GetAllAsync(query => query
            .Where(refund => refund.OrderId == orderId)
            .OrderBy(refund => refund.Id));
    }

    /// <summary>
    /// Gets the refund rows of orders
    /// </summary>
    /// <param name="orderIds">Order identifiers</param>
    /// <returns>The refund rows</returns>
    public virtual async Task<IList<LexwareRefundSync>> GetRefundsByOrderIdsAsync(int[] orderIds)
    {
        var ids = orderIds.ToList();

        return await _refundSyncRepository.GetAllAsync(query => query
            .Where(refund => ids.Contains(refund.OrderId))
            .OrderBy(refund => refund.Id));
    }

    /// <summary>
    /// Gets the refund rows of Lexware credit notes
    /// </summary>
    /// <param name="creditNoteIds">Lexware credit note identifiers</param>
    /// <returns>The refund rows</returns>
    public virtual async Task<IList<LexwareRefundSync>> GetRefundsByCreditNoteIdsAsync(string[] creditNoteIds)
    {
        var ids = creditNoteIds.ToList();

        return await _refundSyncRepository.GetAllAsync(query => query
            .Where(refund => refund.CreditNoteId != null && ids.Contains(refund.CreditNoteId)));
    }

    /// <summary>
    /// Gets a refund row
    /// </summary>
    /// <param name="id">Refund row identifier</param>
    /// <returns>The refund row</returns>
    public virtual async Task<LexwareRefundSync> GetRefundByIdAsync(int id)
    {
        return await _refundSyncRepository.GetByIdAsync(id);
    }

    /// <summary>
    /// Inserts a refund row
    /// </summary>
    /// <param name="refund">Refund row</param>
    public virtual async Task InsertRefundAsync(LexwareRefundSync refund)
    {
        await _refundSyncRepository.InsertAsync(refund);
    }

    /// <summary>
    /// Updates a refund row and stamps the time of the update
    /// </summary>
    /// <param name="refund">Refund row</param>
    public virtual async Task UpdateRefundAsync(LexwareRefundSync refund)
    {
        refund.UpdatedOnUtc = DateTime.UtcNow;
        await _refundSyncRepository.UpdateAsync(refund);
    }

    /// <summary>
    /// Gets the refund rows of a store whose credit note is due: pending rows without a next attempt or whose next attempt has come
    /// </summary>
    /// <param name="storeId">Store identifier</param>
    /// <param name="utcNow">Current time (UTC)</param>
    /// <param name="batchSize">Maximum number of rows</param>
    /// <returns>The due rows, oldest first</returns>
    public virtual async Task<IList<LexwareRefundSync>> GetDueRefundsAsync(int storeId, DateTime utcNow, int batchSize)
    {
        var pendingId = (int)LexwareRefundStatus.Pending;

        return await _refundSyncRepository.GetAllPagedAsync(query => query
            .Where(refund => refund.StoreId == storeId
                && refund.StatusId == pendingId
                && (refund.NextAttemptOnUtc == null || refund.NextAttemptOnUtc <= utcNow))
            .OrderBy(refund => refund.Id), 0, batchSize);
    }

    #endregion

    #endregion
}

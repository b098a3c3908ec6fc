using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Models;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Orders;
using Nop.Services;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Stores;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Misc.LexwareOffice.Factories;

/// <summary>
/// Represents the Lexware Office model factory
/// </summary>
public class LexwareModelFactory
{
    #region Fields

    private readonly IDateTimeHelper _dateTimeHelper;
    private readonly ILexwareLogService _lexwareLogService;
    private readonly ILocalizationService _localizationService;
    private readonly IOrderService _orderService;
    private readonly IStoreService _storeService;

    #endregion

    #region Ctor

    public LexwareModelFactory(IDateTimeHelper dateTimeHelper, ILexwareLogService lexwareLogService, ILocalizationService localizationService,
        IOrderService orderService, IStoreService storeService)
    {
        _dateTimeHelper = dateTimeHelper;
        _lexwareLogService = lexwareLogService;
        _localizationService = localizationService;
        _orderService = orderService;
        _storeService = storeService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Converts a nullable UTC date into the application time zone
    /// </summary>
    /// <param name="utcDate">Nullable UTC date and time</param>
    /// <returns>Local date and time; null when the UTC date is missing</returns>
    private async Task<DateTime?> ToLocalTimeAsync(DateTime? utcDate)
    {
        return utcDate.HasValue
            ? await _dateTimeHelper.ConvertToUserTimeAsync(utcDate.Value, DateTimeKind.Utc)
            : null;
    }

    /// <summary>
    /// Prepares the items of an enum filter: "any" (empty value) first, the selected item marked
    /// </summary>
    private static async Task<IList<SelectListItem>> PrepareEnumItemsAsync<TEnum>(string anyText, int? selectedId) where TEnum : struct
    {
        var items = (await default(TEnum).ToSelectListAsync(false))
            .Select(item => new SelectListItem(item.Text, item.Value, item.Value == selectedId?.ToString()))
            .ToList();
        items.Insert(0, new SelectListItem(anyText, string.Empty, !selectedId.HasValue));

        return items;
    }

    /// <summary>
    /// Gets the Lexware dashboard URL of the synced document
    /// </summary>
    /// <param name="record">Lexware sync record</param>
    /// <returns>Document URL; null when the order has no document</returns>
    public static string? GetDocumentUrl(LexwareOrderSync? record)
    {
        if (string.IsNullOrWhiteSpace(record?.InvoiceId))
            return null;

        var template = record.DocumentType == DocumentType.SalesVoucher
            ? LexwareOfficeDefaults.SalesVoucherPermalink
            : LexwareOfficeDefaults.InvoicePermalink;

        return LexwareOfficeDefaults.GetPermalink(template, record.InvoiceId);
    }

    /// <summary>
    /// Prepares the model of a Lexware sync record
    /// </summary>
    /// <param name="record">Lexware sync record</param>
    /// <param name="order">Order the record belongs to; may be null for a deleted order</param>
    /// <param name="storeName">Store name snapshot taken when the order was synced</param>
    /// <param name="refunds">Refund sync records of the order</param>
    /// <returns>Model</returns>
    public virtual async Task<LexwareOrderSyncModel> PrepareSyncModelAsync(LexwareOrderSync record, Order? order, string? storeName, IList<LexwareRefundSync>? refunds)
    {
        var hasDocument = !string.IsNullOrWhiteSpace(record.InvoiceId);

        var model = new LexwareOrderSyncModel
        {
            Id = record.Id,
            OrderId = record.OrderId,
            CustomOrderNumber = order?.CustomOrderNumber ?? record.OrderId.ToString(),
            StoreName = storeName,
            StatusId = record.StatusId,
            Status = await _localizationService.GetLocalizedEnumAsync(record.Status),
            DocumentTypeId = record.DocumentTypeId,
            DocumentType = hasDocument ? await _localizationService.GetLocalizedEnumAsync(record.DocumentType) : null,
            PaymentStatusId = record.PaymentStatusId,
            PaymentStatus = await _localizationService.GetLocalizedEnumAsync(record.PaymentStatus),
            DocumentStatusId = record.DocumentStatusId,
            DocumentStatus = await _localizationService.GetLocalizedEnumAsync(record.DocumentStatus),
            InvoiceId = record.InvoiceId,
            InvoiceNumber = record.InvoiceNumber,
            InvoiceStatus = record.InvoiceStatus,
            InvoiceTotal = hasDocument ? $"{record.InvoiceTotal:0.00} {record.CurrencyCode}".Trim() : null,
            TaxType = record.TaxType,
            LastSource = await _localizationService.GetLocalizedEnumAsync(record.LastSource),
            Attempts = record.Attempts,
            LastError = record.LastError,
            NextAttemptOn = await ToLocalTimeAsync(record.NextAttemptOnUtc),
            UploadedOn = await ToLocalTimeAsync(record.UploadedOnUtc),
            PaidOn = await ToLocalTimeAsync(record.PaidOnUtc),
            MarkedPaidOn = await ToLocalTimeAsync(record.MarkedPaidOnUtc),
            DocumentSentOn = await ToLocalTimeAsync(record.DocumentSentOnUtc),
            UpdatedOn = (await ToLocalTimeAsync(record.UpdatedOnUtc)).Value,
            OpenInLexwareUrl = GetDocumentUrl(record),
            ContactUrl = LexwareOfficeDefaults.GetPermalink(LexwareOfficeDefaults.ContactPermalink, record.ContactId),
            HasPdf = hasDocument && record.DocumentType == DocumentType.Invoice
                && !string.IsNullOrWhiteSpace(record.InvoiceStatus)
                && !string.Equals(record.InvoiceStatus, LexwareDocumentStatus.Draft.ToString(), StringComparison.InvariantCultureIgnoreCase)
        };

        if (refunds?.Any() == true)
        {
            model.RefundsSummary = string.Join("; ", await refunds
                .GroupBy(refund => refund.Status)
                .SelectAwait(async group => $"{group.Count()} {await _localizationService.GetLocalizedEnumAsync(group.Key)}")
                .ToListAsync());
        }

        return model;
    }

    /// <summary>
    /// Prepares the model of a Lexware refund sync record
    /// </summary>
    /// <param name="refund">Refund sync record</param>
    /// <param name="record">Order sync record the refund belongs to</param>
    /// <param name="canSend">Whether the credit note can be sent manually</param>
    /// <returns>Model</returns>
    public virtual async Task<LexwareRefundModel> PrepareRefundModelAsync(LexwareRefundSync refund, LexwareOrderSync? record, bool canSend)
    {
        var isVoucher = record?.DocumentType == DocumentType.SalesVoucher;

        return new LexwareRefundModel
        {
            Id = refund.Id,
            RefundType = await _localizationService.GetLocalizedEnumAsync(refund.RefundType),
            StatusId = refund.StatusId,
            Status = await _localizationService.GetLocalizedEnumAsync(refund.Status),
            Amount = refund.Amount.ToString("0.00"),
            CreditNoteNumber = refund.CreditNoteNumber,
            CreditNoteStatus = refund.CreditNoteStatus,
            CreditNoteUrl = LexwareOfficeDefaults.GetPermalink(isVoucher
                ? LexwareOfficeDefaults.SalesVoucherPermalink
                : LexwareOfficeDefaults.CreditNotePermalink, refund.CreditNoteId),
            IsLinked = refund.IsLinked,
            HasPdf = !isVoucher && !string.IsNullOrWhiteSpace(refund.CreditNoteId),
            Attempts = refund.Attempts,
            LastError = refund.LastError,
            NextAttemptOn = await ToLocalTimeAsync(refund.NextAttemptOnUtc),
            CreatedOn = (await ToLocalTimeAsync(refund.CreatedOnUtc)).Value,
            CompletedOn = await ToLocalTimeAsync(refund.CompletedOnUtc),
            CanSend = canSend && refund.Status != LexwareRefundStatus.Created && refund.Status != LexwareRefundStatus.Pending
        };
    }

    /// <summary>
    /// Prepares the filter options of the log search model
    /// </summary>
    /// <param name="searchModel">Log search model</param>
    /// <param name="logTypeId">Selected log type identifier; null for any</param>
    /// <param name="logLevelId">Selected log level identifier; null for any</param>
    /// <returns>Log search model</returns>
    public virtual async Task<LexwareLogSearchModel> PrepareLogSearchModelAsync(LexwareLogSearchModel searchModel, int? logTypeId, int? logLevelId)
    {
        var anyText = await _localizationService.GetResourceAsync("Plugins.Misc.LexwareOffice.Any");

        searchModel.AvailableStores.Add(new SelectListItem(anyText, "0"));
        foreach (var store in await _storeService.GetAllStoresAsync())
            searchModel.AvailableStores.Add(new SelectListItem(store.Name, store.Id.ToString()));

        searchModel.AvailableLogTypes = await PrepareEnumItemsAsync<LexwareLogType>(anyText, logTypeId);
        searchModel.AvailableLogLevels = await PrepareEnumItemsAsync<LexwareLogLevel>(anyText, logLevelId);

        return searchModel;
    }

    /// <summary>
    /// Prepares one page of log rows
    /// </summary>
    /// <param name="searchModel">Log search model (dates are whole days)</param>
    /// <param name="logTypeId">Log type identifier; null for any</param>
    /// <param name="logLevelId">Log level identifier; null for any</param>
    /// <returns>Log list model</returns>
    public virtual async Task<LexwareLogListModel> PrepareLogListModelAsync(LexwareLogSearchModel searchModel, int? logTypeId, int? logLevelId)
    {
        var logs = await _lexwareLogService.SearchLogsAsync(searchModel.CreatedFrom?.Date, searchModel.CreatedTo?.Date.AddDays(1),
            searchModel.StoreId, logTypeId, logLevelId, searchModel.OrderId, searchModel.SearchText, searchModel.Page - 1, searchModel.PageSize);
        var storeNames = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);

        return await new LexwareLogListModel().PrepareToGridAsync(searchModel, logs, () => logs.SelectAwait(async log => new LexwareLogModel
        {
            Id = log.Id,
            StoreName = storeNames.GetValueOrDefault(log.StoreId),
            LogTypeId = log.LogTypeId,
            LogType = await _localizationService.GetLocalizedEnumAsync(log.LogType),
            LogLevelId = log.LogLevelId,
            LogLevel = await _localizationService.GetLocalizedEnumAsync(log.LogLevel),
            OrderId = log.OrderId,
            CustomOrderNumber = log.OrderId > 0 ? (await _orderService.GetOrderByIdAsync(log.OrderId))?.CustomOrderNumber : null,
            Sku = log.Sku,
            Message = log.Message,
            Details = log.Details,
            CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(log.CreatedOnUtc, DateTimeKind.Utc)
        }));
    }

    #endregion
}

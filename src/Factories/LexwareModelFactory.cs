using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Models;
using Nop.Core.Domain.Orders;
using Nop.Services.Helpers;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.LexwareOffice.Factories;

/// <summary>
/// Represents the Lexware Office model factory
/// </summary>
public class LexwareModelFactory
{
    #region Fields

    private readonly IDateTimeHelper _dateTimeHelper;
    private readonly ILocalizationService _localizationService;

    #endregion

    #region Ctor

    public LexwareModelFactory(IDateTimeHelper dateTimeHelper, ILocalizationService localizationService)
    {
        _dateTimeHelper = dateTimeHelper;
        _localizationService = localizationService;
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
            UpdatedOn = (await ToLocalTimeAsync(record.UpdatedOnUtc))!.Value,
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
            CreatedOn = (await ToLocalTimeAsync(refund.CreatedOnUtc))!.Value,
            CompletedOn = await ToLocalTimeAsync(refund.CompletedOnUtc),
            CanSend = canSend && refund.Status != LexwareRefundStatus.Created && refund.Status != LexwareRefundStatus.Pending
        };
    }

    #endregion
}

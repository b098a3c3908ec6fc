using Nop.Core;

namespace MelveVo.Plugin.Misc.LexwareOffice.Domain;

/// <summary>
/// Represents the Lexware Office sync state of an order
/// </summary>
public class LexwareOrderSync : BaseEntity
{
    /// <summary>
    /// Gets or sets the order identifier
    /// </summary>
    public int OrderId { get; set; }

    /// <summary>
    /// Gets or sets the store identifier of the order
    /// </summary>
    public int StoreId { get; set; }

    /// <summary>
    /// Gets or sets the sync status identifier
    /// </summary>
    public int StatusId { get; set; }

    /// <summary>
    /// Gets or sets the document type identifier
    /// </summary>
    public int DocumentTypeId { get; set; }

    /// <summary>
    /// Gets or sets the last known Lexware payment status identifier
    /// </summary>
    public int PaymentStatusId { get; set; }

    /// <summary>
    /// Gets or sets the Lexware document status identifier
    /// </summary>
    public int DocumentStatusId { get; set; }

    /// <summary>
    /// Gets or sets the Lexware document (invoice/voucher) id
    /// </summary>
    public string? InvoiceId { get; set; }

    /// <summary>
    /// Gets or sets the Lexware document (invoice) number
    /// </summary>
    public string? InvoiceNumber { get; set; }

    /// <summary>
    /// Gets or sets the raw Lexware document status
    /// </summary>
    public string? InvoiceStatus { get; set; }

    /// <summary>
    /// Gets or sets the document's total amount
    /// </summary>
    public decimal InvoiceTotal { get; set; }

    /// <summary>
    /// Gets or sets the currency code of the document's total amount
    /// </summary>
    public string? CurrencyCode { get; set; }

    /// <summary>
    /// Gets or sets the tax type that was used
    /// </summary>
    public string? TaxType { get; set; }

    /// <summary>
    /// Gets or sets the Lexware contact id that was used or created
    /// </summary>
    public string? ContactId { get; set; }

    /// <summary>
    /// Gets or sets the Lexware organization (tenant) id the document was synced to
    /// </summary>
    public string? OrganizationId { get; set; }

    /// <summary>
    /// Gets or sets the source identifier that performed the last attempt
    /// </summary>
    public int LastSourceId { get; set; }

    /// <summary>
    /// Gets or sets the number of attempts spent
    /// </summary>
    public int Attempts { get; set; }

    /// <summary>
    /// Gets or sets the last error message
    /// </summary>
    public string? LastError { get; set; }

    /// <summary>
    /// Gets or sets the date and time of the next retry attempt (UTC)
    /// </summary>
    public DateTime? NextAttemptOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the date and time when the sync entered the Uncertain state (UTC)
    /// </summary>
    public DateTime? UncertainSinceUtc { get; set; }

    /// <summary>
    /// Gets or sets the hash of the text document that was used for the current document version
    /// </summary>
    public string? UncertainTextHash { get; set; }

    /// <summary>
    /// Gets or sets the date and time when the sync record was created (UTC)
    /// </summary>
    public DateTime CreatedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the date and time when the sync record was last updated (UTC)
    /// </summary>
    public DateTime UpdatedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the date and time of the invoice upload (UTC)
    /// </summary>
    public DateTime? UploadedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the date and time when the payment was booked in Lexware (UTC)
    /// </summary>
    public DateTime? PaidOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the date and time when the order was marked as paid in nopCommerce (UTC)
    /// </summary>
    public DateTime? MarkedPaidOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the date and time when the finalized document was sent to the customer (UTC)
    /// </summary>
    public DateTime? DocumentSentOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the order note identifier
    /// </summary>
    public int OrderNoteId { get; set; }

    /// <summary>
    /// Gets or sets the sync status
    /// </summary>
    public LexwareSyncStatus Status
    {
        get => (LexwareSyncStatus)StatusId;
        set => StatusId = (int)value;
    }

    /// <summary>
    /// Gets or sets the document type that was created
    /// </summary>
    public DocumentType DocumentType
    {
        get => (DocumentType)DocumentTypeId;
        set => DocumentTypeId = (int)value;
    }

    /// <summary>
    /// Gets or sets the last known Lexware payment status
    /// </summary>
    public LexwarePaymentStatus PaymentStatus
    {
        get => (LexwarePaymentStatus)PaymentStatusId;
        set => PaymentStatusId = (int)value;
    }

    /// <summary>
    /// Gets or sets the Lexware document status
    /// </summary>
    public LexwareDocumentStatus DocumentStatus
    {
        get => (LexwareDocumentStatus)DocumentStatusId;
        set => DocumentStatusId = (int)value;
    }

    /// <summary>
    /// Gets or sets the source that performed the last attempt
    /// </summary>
    public UploadSource LastSource
    {
        get => (UploadSource)LastSourceId;
        set => LastSourceId = (int)value;
    }
}

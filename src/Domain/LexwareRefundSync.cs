using Nop.Core;

namespace MelveVo.Plugin.Misc.LexwareOffice.Domain;

/// <summary>
/// Represents the Lexware Office sync state of a single refund of an order
/// </summary>
public class LexwareRefundSync : BaseEntity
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
    /// Gets or sets the refund type identifier
    /// </summary>
    public int RefundTypeId { get; set; }

    /// <summary>
    /// Gets or sets the sync status identifier
    /// </summary>
    public int StatusId { get; set; }

    /// <summary>
    /// Gets or sets the refunded amount
    /// </summary>
    public decimal Amount { get; set; }

    /// <summary>
    /// Gets or sets the Lexware credit note id
    /// </summary>
    public string? CreditNoteId { get; set; }

    /// <summary>
    /// Gets or sets the Lexware credit note number
    /// </summary>
    public string? CreditNoteNumber { get; set; }

    /// <summary>
    /// Gets or sets the raw Lexware credit note status
    /// </summary>
    public string? CreditNoteStatus { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the credit note is linked to the order's invoice
    /// </summary>
    public bool IsLinked { get; set; }

    /// <summary>
    /// Gets or sets the Lexware organization (tenant) id the refund was synced to
    /// </summary>
    public string? OrganizationId { get; set; }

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
    /// Gets or sets the date and time when the sync record was created (UTC)
    /// </summary>
    public DateTime CreatedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the date and time when the sync record was last updated (UTC)
    /// </summary>
    public DateTime UpdatedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the date and time when the refund was fully processed (UTC)
    /// </summary>
    public DateTime? CompletedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the refund type
    /// </summary>
    public LexwareRefundType RefundType
    {
        get => (LexwareRefundType)RefundTypeId;
        set => RefundTypeId = (int)value;
    }

    /// <summary>
    /// Gets or sets the sync status
    /// </summary>
    public LexwareRefundStatus Status
    {
        get => (LexwareRefundStatus)StatusId;
        set => StatusId = (int)value;
    }
}

using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.LexwareOffice.Models;

/// <summary>
/// Represents the Lexware Office sync state of one refund (credit note) of an order
/// </summary>
public record LexwareRefundModel : BaseNopEntityModel
{
    public string RefundType { get; set; }

    public int StatusId { get; set; }

    public string Status { get; set; }

    /// <summary>
    /// Gets or sets the refunded amount, already formatted
    /// </summary>
    public string Amount { get; set; }

    public string CreditNoteNumber { get; set; }

    public string CreditNoteStatus { get; set; }

    public int Attempts { get; set; }

    public string LastError { get; set; }

    public DateTime? NextAttemptOn { get; set; }

    public DateTime CreatedOn { get; set; }

    public DateTime? CompletedOn { get; set; }

    public string CreditNoteUrl { get; set; }

    public bool IsLinked { get; set; }

    public bool HasPdf { get; set; }

    public bool CanSend { get; set; }
}

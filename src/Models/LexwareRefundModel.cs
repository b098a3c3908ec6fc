using System;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.LexwareOffice.Models;

/// <summary>
/// Represents the Lexware Office sync state of one refund (credit note) of an order
/// </summary>
public record LexwareRefundModel : BaseNopEntityModel
{
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Refund.RefundType")]
    public string RefundType { get; set; }

    public int StatusId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Refund.Status")]
    public string Status { get; set; }

    /// <summary>
    /// Gets or sets the refunded amount, already formatted
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Refund.Amount")]
    public string Amount { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Refund.CreditNoteNumber")]
    public string CreditNoteNumber { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Refund.CreditNoteStatus")]
    public string CreditNoteStatus { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Refund.Attempts")]
    public int Attempts { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Refund.LastError")]
    public string LastError { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Refund.NextAttemptOn")]
    public DateTime? NextAttemptOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Refund.CreatedOn")]
    public DateTime CreatedOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Refund.CompletedOn")]
    public DateTime? CompletedOn { get; set; }

    public string CreditNoteUrl { get; set; }
    public bool IsLinked { get; set; }
    public bool HasPdf { get; set; }
    public bool CanSend { get; set; }
}

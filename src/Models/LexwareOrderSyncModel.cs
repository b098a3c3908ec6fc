/*
 * Holds one order's accounting-sync state for an admin view as a mutable record with an inherited
 * entity id. Labelled members take their captions from localized resource keys through
 * NopResourceDisplayName, while the bare ids, links and flags carry none. The only logic is the
 * constructor, which seeds the refund list; every other value is set by whoever builds the model.
 */
using System;
using System.Collections.Generic;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.LexwareOffice.Models;

public record LexwareOrderSyncModel : BaseNopEntityModel
{
    public LexwareOrderSyncModel()
    {
        // The collection expression yields a List, so views can enumerate it and mappers can add
        // refunds without a null check; assigning null afterwards removes that guarantee.
        Refunds = [];
    }

    public int OrderId { get; set; }

    /// <summary>
    /// The resource key named OrderId labels this custom order number, whereas the numeric OrderId
    /// above has no caption.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.OrderId")]
    public string CustomOrderNumber { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.Store")]
    public string StoreName { get; set; }

    /// <summary>
    /// Each status comes as a numeric id plus its text, and nothing here keeps a pair in step, so
    /// both halves must be filled together.
    /// </summary>
    public int StatusId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.Status")]
    public string Status { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.DocumentType")]
    public string DocumentType { get; set; }

    public int DocumentTypeId { get; set; }

    public int PaymentStatusId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.PaymentStatus")]
    public string PaymentStatus { get; set; }

    public int DocumentStatusId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.DocumentStatus")]
    public string DocumentStatus { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.Invoice")]
    public string InvoiceId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.InvoiceNumber")]
    public string InvoiceNumber { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.InvoiceStatus")]
    public string InvoiceStatus { get; set; }

    /// <summary>
    /// This is a string, so the total arrives already formatted and no arithmetic happens in this
    /// model.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.InvoiceTotal")]
    public string InvoiceTotal { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.TaxType")]
    public string TaxType { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.LastSource")]
    public string LastSource { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.Attempts")]
    public int Attempts { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.LastError")]
    public string LastError { get; set; }

    /// <summary>
    /// These dates are nullable so an unset time stays null; UpdatedOn below is not nullable and
    /// reads DateTime.MinValue until it is assigned.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.NextAttemptOn")]
    public DateTime? NextAttemptOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.UploadedOn")]
    public DateTime? UploadedOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.PaidOn")]
    public DateTime? PaidOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.MarkedPaidOn")]
    public DateTime? MarkedPaidOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.DocumentSentOn")]
    public DateTime? DocumentSentOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.UpdatedOn")]
    public DateTime UpdatedOn { get; set; }

    /// <summary>
    /// This is set independently of the Refunds list; nothing here derives one from the other.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Sync.Refunds")]
    public string RefundsSummary { get; set; }

    public string OpenInLexwareUrl { get; set; }
    public string ContactUrl { get; set; }
    public bool IsEnabled { get; set; }
    public bool CanEdit { get; set; }
    public bool CanViewLog { get; set; }
    public bool HasPdf { get; set; }
    public int LogCount { get; set; }
    public IList<LexwareRefundModel> Refunds { get; set; }
}

/*
 * Plain data holders for a sales voucher, bookkeeping voucher and address, plus article
 * candidates, warnings, tax and contact flags and failure details; they hold no logic, so the code
 * that fills and reads them sets their use.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public class LexwareInvoiceDraft
{
    public LexwareSalesVoucher Invoice { get; set; }
    public LexwareBookkeepingVoucher Voucher { get; set; }
    public LexwareVoucherAddress Address { get; set; }

    /// <summary>
    /// Getter-only and created empty, so a new draft's lists are never null and callers add to them
    /// rather than replace them.
    /// </summary>
    public IList<LexwareArticleCandidate> ArticleCandidates { get; } = new List<LexwareArticleCandidate>();
    public IList<string> Warnings { get; } = new List<string>();

    public string RecipientName { get; set; }
    public decimal ExpectedTotal { get; set; }
    public string TaxType { get; set; }
    public string TaxSubType { get; set; }

    public bool RequiresContact { get; set; }
    public bool RequiresCompanyContact { get; set; }
    public bool RequiresTaxFreeContact { get; set; }

    /// <summary>
    /// With Retryable defaulting to true, a failure recorded without setting these counts as a
    /// retryable order-upload failure.
    /// </summary>
    public LexwareLogType FailedStep { get; set; } = LexwareLogType.OrderUpload;
    public string OrderMarker { get; set; }
    public string Language { get; set; }
    public bool Retryable { get; set; } = true;
    public string Error { get; set; }
    public string Sku { get; set; }
}

public class LexwareArticleCandidate
{
    public LexwareLineItem Line { get; set; }
    public string ArticleNumber { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Gtin { get; set; }
    public string Type { get; set; }
    public decimal NetPrice { get; set; }
    public decimal GrossPrice { get; set; }
    public decimal TaxRate { get; set; }
}

/*
 * Holds the state of the plugin's admin configuration screen as it passes between controller, view
 * and model binding. Most editable settings come with a matching _OverrideForStore flag. Following
 * the usual nopCommerce pattern, that flag and ActiveStoreScopeConfiguration together decide
 * whether a value is saved for one store or left to the shared default. Each dropdown pairs a
 * bound value with an IList<SelectListItem> of choices. The connection, company-profile, warning
 * and licence fields carry status for display and have no override flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.LexwareOffice.Models;

/// <summary>
/// As a record, two instances compare equal only when every property matches, and for the lists
/// that means the same list reference, not equal contents.
/// </summary>
public record ConfigurationModel : BaseNopModel
{
  #region Ctor

  /// <summary>
  /// Every collection expression here creates a new empty List, so the view can enumerate or fill
  /// any option list without a null check. Model binding may still replace a list with what the
  /// form posts.
  /// </summary>
  public ConfigurationModel()
  {
    SetupWarnings = [];
    AvailableDocumentTypes = [];
    AvailableExportTriggers = [];
    AvailableInvoiceDateSources = [];
    AvailableShippingDateSources = [];
    AvailableSalesTypes = [];
    AvailableTaxModes = [];
    AvailableDocumentLanguages = [];
    AvailablePrintLayouts = [];
    AvailablePostingCategories = [];
    AvailablePaymentMethods = [];
    // Unlike its neighbours this is a selection, not a set of choices. Empty means no payment
    // method is chosen.
    SelectedExcludedPaymentMethods = [];
    AvailableContactModes = [];
    AvailableItemSyncModes = [];
    AvailableProductKeys = [];
    AvailableLogModes = [];
  }

  #endregion

  #region Properties

  /// <summary>
  /// Id of the store whose values are being edited. In nopCommerce, 0 means the all-stores scope,
  /// and there the _OverrideForStore flags carry no meaning.
  /// </summary>
  public int ActiveStoreScopeConfiguration { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.Enabled")]
  public bool Enabled { get; set; }
  /// <summary>
  /// True when Enabled is stored for the active store instead of being inherited. Every
  /// _OverrideForStore flag below follows this rule for its own setting.
  /// </summary>
  public bool Enabled_OverrideForStore { get; set; }

  /// <summary>
  /// DataType.Password makes the editor render a masked input. NoTrim keeps leading and trailing
  /// whitespace during binding, so the key is stored exactly as typed.
  /// </summary>
  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.ApiKey")]
  [DataType(DataType.Password)]
  [NoTrim]
  public string ApiKey { get; set; }
  public bool ApiKey_OverrideForStore { get; set; }
  /// <summary>
  /// Kept separate from ApiKey, so the screen can tell that a key is stored even when ApiKey itself
  /// is empty.
  /// </summary>
  public bool HasApiKey { get; set; }

  public bool IsConnected { get; set; }

  public string CompanyName { get; set; }

  public string ProfileTaxType { get; set; }

  public bool SmallBusiness { get; set; }

  public string DistanceSalesPrinciple { get; set; }

  public string BusinessFeatures { get; set; }

  /// <summary>
  /// Nullable, so the absence of a creation time stays distinct from DateTime.MinValue.
  /// </summary>
  public DateTime? ConnectionCreatedOn { get; set; }

  public bool ApiKeyExpiresSoon { get; set; }

  /// <summary>
  /// Unlike ListsError, which holds a single message, this can collect several entries at once.
  /// </summary>
  public IList<string> SetupWarnings { get; set; }

  public string ListsError { get; set; }

  /// <summary>
  /// Each Value in AvailableDocumentTypes must parse as an int for the posted choice to bind here.
  /// The other int-backed dropdowns below follow the same rule.
  /// </summary>
  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.DocumentType")]
  public int DocumentTypeId { get; set; }
  public bool DocumentTypeId_OverrideForStore { get; set; }
  public IList<SelectListItem> AvailableDocumentTypes { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.ExportTrigger")]
  public int ExportTriggerId { get; set; }
  public bool ExportTriggerId_OverrideForStore { get; set; }
  public IList<SelectListItem> AvailableExportTriggers { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.ExportFromDateUtc")]
  [UIHint("DateTime")]
  public DateTime ExportFromDateUtc { get; set; }
  public bool ExportFromDateUtc_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.FinalizeInvoices")]
  public bool FinalizeInvoices { get; set; }
  public bool FinalizeInvoices_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.InvoiceDateSource")]
  public int InvoiceDateSourceId { get; set; }
  public bool InvoiceDateSourceId_OverrideForStore { get; set; }
  public IList<SelectListItem> AvailableInvoiceDateSources { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.ShippingDateSource")]
  public int ShippingDateSourceId { get; set; }
  public bool ShippingDateSourceId_OverrideForStore { get; set; }
  public IList<SelectListItem> AvailableShippingDateSources { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.SalesType")]
  public int SalesTypeId { get; set; }
  public bool SalesTypeId_OverrideForStore { get; set; }
  public IList<SelectListItem> AvailableSalesTypes { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.TaxMode")]
  public int TaxModeId { get; set; }
  public bool TaxModeId_OverrideForStore { get; set; }
  public IList<SelectListItem> AvailableTaxModes { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.DocumentLanguage")]
  public int DocumentLanguageId { get; set; }
  public bool DocumentLanguageId_OverrideForStore { get; set; }
  public IList<SelectListItem> AvailableDocumentLanguages { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.PrintLayoutId")]
  public string PrintLayoutId { get; set; }
  public bool PrintLayoutId_OverrideForStore { get; set; }
  public IList<SelectListItem> AvailablePrintLayouts { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.InvoiceTitle")]
  public string InvoiceTitle { get; set; }
  public bool InvoiceTitle_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.InvoiceIntroduction")]
  public string InvoiceIntroduction { get; set; }
  public bool InvoiceIntroduction_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.InvoiceRemark")]
  public string InvoiceRemark { get; set; }
  public bool InvoiceRemark_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.PaidPaymentTermLabel")]
  public string PaidPaymentTermLabel { get; set; }
  public bool PaidPaymentTermLabel_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.UnpaidPaymentTermLabel")]
  public string UnpaidPaymentTermLabel { get; set; }
  public bool UnpaidPaymentTermLabel_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.PaymentTermDays")]
  public int PaymentTermDays { get; set; }
  public bool PaymentTermDays_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.UnitName")]
  public string UnitName { get; set; }
  public bool UnitName_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.VoucherNumberPrefix")]
  public string VoucherNumberPrefix { get; set; }
  public bool VoucherNumberPrefix_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.AttachPdfToVoucher")]
  public bool AttachPdfToVoucher { get; set; }
  public bool AttachPdfToVoucher_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.PostingCategoryId")]
  public string PostingCategoryId { get; set; }
  public bool PostingCategoryId_OverrideForStore { get; set; }
  public IList<SelectListItem> AvailablePostingCategories { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.ExcludedPaymentMethods")]
  public IList<string> SelectedExcludedPaymentMethods { get; set; }
  public bool ExcludedPaymentMethods_OverrideForStore { get; set; }
  public IList<SelectListItem> AvailablePaymentMethods { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.SkipZeroTotalOrders")]
  public bool SkipZeroTotalOrders { get; set; }
  public bool SkipZeroTotalOrders_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.MaxUploadAttempts")]
  public int MaxUploadAttempts { get; set; }
  public bool MaxUploadAttempts_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.ContactMode")]
  public int ContactModeId { get; set; }
  public bool ContactModeId_OverrideForStore { get; set; }
  public IList<SelectListItem> AvailableContactModes { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.UseCompanyAsContact")]
  public bool UseCompanyAsContact { get; set; }
  public bool UseCompanyAsContact_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.ItemSyncMode")]
  public int ItemSyncModeId { get; set; }
  public bool ItemSyncModeId_OverrideForStore { get; set; }
  public IList<SelectListItem> AvailableItemSyncModes { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.ProductKey")]
  public int ProductKeyId { get; set; }
  public bool ProductKeyId_OverrideForStore { get; set; }
  public IList<SelectListItem> AvailableProductKeys { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.UseDistanceSales")]
  public bool UseDistanceSales { get; set; }
  public bool UseDistanceSales_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.MarkOrdersPaid")]
  public bool MarkOrdersPaid { get; set; }
  public bool MarkOrdersPaid_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.SyncRefunds")]
  public bool SyncRefunds { get; set; }
  public bool SyncRefunds_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.VoidCancelledOrders")]
  public bool VoidCancelledOrders { get; set; }
  public bool VoidCancelledOrders_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.SendInvoiceEmail")]
  public bool SendInvoiceEmail { get; set; }
  public bool SendInvoiceEmail_OverrideForStore { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.AddInvoiceToOrderNotes")]
  public bool AddInvoiceToOrderNotes { get; set; }
  public bool AddInvoiceToOrderNotes_OverrideForStore { get; set; }

  /// <summary>
  /// Has no display-name attribute and no override flag, so it is not a per-store editable setting
  /// in this model.
  /// </summary>
  public int MessageTemplateId { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.LogMode")]
  public int LogModeId { get; set; }
  public bool LogModeId_OverrideForStore { get; set; }
  /// <summary>
  /// LogRetentionDays, showDebugInfo, SerialNumber and StoreUrl below have no override flags, so
  /// within this model each holds one value regardless of store scope.
  /// </summary>
  public IList<SelectListItem> AvailableLogModes { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.LogRetentionDays")]
  public int LogRetentionDays { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.showDebugInfo")]
  public bool showDebugInfo { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.SerialNumber")]
  public string SerialNumber { get; set; }

  [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Fields.StoreUrl")]
  public string StoreUrl { get; set; }

  /// <summary>
  /// Not paired with an override flag.
  /// </summary>
  public LicenseStatus LicenseStatus { get; set; }

  /// <summary>
  /// Held as text rather than a DateTime, so binding does no date parsing on it.
  /// </summary>
  public string TrialPeriodEnd { get; set; }

  #endregion
}

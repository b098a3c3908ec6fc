/*
 * Admin endpoints that let a user trigger Lexware Office work for single orders, single refunds or
 * batches of orders, download the resulting PDFs, and browse the integration log. Each POST action
 * calls the office service and gets back a tuple of the affected entity and a message. It passes
 * that message to NotifyAsync, which treats an empty message as success and anything else as an
 * error, and then returns the redirect built by ToOrder. The PDF actions stream the file when
 * bytes came back; otherwise they go through NotifyAsync as well. Log turns the query string into
 * nullable filters before asking the model factory for the search and list models.
 */
using Microsoft.AspNetCore.Mvc;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Factories;
using MelveVo.Plugin.Misc.LexwareOffice.Models;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.LexwareOffice.Controllers;

/// <summary>
/// Provides the Lexware Office actions of the admin order page and order list, and the log page
/// </summary>
public class LexwareOfficeOrderController : BaseAdminController
{
    #region Fields

    /// <summary>
    /// Log passes this explicit path to View, so the view is found without the usual lookup by
    /// controller and action name.
    /// </summary>
    private const string LogViewPath = "~/Plugins/MelveVo.Misc.LexwareOffice/Views/LexwareLog/List.cshtml";

    private readonly ILexwareOfficeService _lexwareOfficeService;
    private readonly ILexwareOrderSyncService _lexwareOrderSyncService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    /// <summary>
    /// Builds both the search model and the list model that Log renders.
    /// </summary>
    private readonly LexwareModelFactory _lexwareModelFactory;

    #endregion

    #region Ctor

    public LexwareOfficeOrderController(ILexwareOfficeService lexwareOfficeService,
        ILexwareOrderSyncService lexwareOrderSyncService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        LexwareModelFactory lexwareModelFactory)
    {
        _lexwareOfficeService = lexwareOfficeService;
        _lexwareOrderSyncService = lexwareOrderSyncService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _lexwareModelFactory = lexwareModelFactory;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Returns to the admin order page, or to the order list when there is no order
    /// </summary>
    private IActionResult ToOrder(int orderId) => orderId > 0
        ? RedirectToAction("Edit", "Order", new { id = orderId, area = AreaNames.ADMIN })
        : RedirectToAction("List", "Order", new { area = AreaNames.ADMIN });

    /// <summary>
    /// Shows the success text, or the error the service returned (a resource key or a text), and returns to the given page
    /// </summary>
    private async Task<IActionResult> NotifyAsync(IActionResult next, string error, string successKey, params object[] args)
    {
        // A null or empty error means success. In that case the success resource is formatted with
        // args; for example, ExportOrder passes the invoice number as the single argument.
        if (string.IsNullOrEmpty(error))
            _notificationService.SuccessNotification(string.Format(await _localizationService.GetResourceAsync(successKey), args));
        else
            _notificationService.ErrorNotification(error.StartsWith("Plugins.", StringComparison.Ordinal)
                ? await _localizationService.GetResourceAsync(error)
                : error);

        // The given redirect is returned unchanged, so the queued notification appears on the page
        // the user is sent to.
        return next;
    }

    /// <summary>
    /// Returns the PDF, or shows the service's error and returns to the given page
    /// </summary>
    private async Task<IActionResult> PdfAsync((byte[] Bytes, string FileName, string Error) pdf, IActionResult next)
    {
        // Null bytes make the comparison null, which is false, so both a missing and an empty PDF
        // take the notification path.
        if (pdf.Bytes?.Length > 0)
            return File(pdf.Bytes, "application/pdf", pdf.FileName);

        // A null successKey is safe here: the error passed is never empty, so only the error
        // branch of NotifyAsync runs. The fallback key starts with "Plugins." and is therefore
        // localized.
        return await NotifyAsync(next, string.IsNullOrEmpty(pdf.Error) ? "Plugins.MelveVo.Misc.LexwareOffice.Pdf.NotAvailable" : pdf.Error, null);
    }

    /// <summary>
    /// Gets a type or level filter; the "any" item sends an empty value, which binds to 0, a value of both enums
    /// </summary>
    private int? GetFilterId(string name, int value) => string.IsNullOrEmpty(Request.Query[name]) ? null : value;

    #endregion

    #region Methods

    [HttpPost]
    [CheckPermission(LexwareOfficePermissions.Edit)]
    public async Task<IActionResult> ExportOrder(int orderId)
    {
        // The first tuple element is discarded; only the upload result decides what the user sees.
        var (_, result) = await _lexwareOfficeService.ExportOrderManuallyAsync(orderId);
        // An order that was already uploaded also counts as exported, so a repeated click produces
        // the success text rather than an error.
        var exported = result.Outcome is LexwareUploadResult.UploadOutcome.Uploaded or LexwareUploadResult.UploadOutcome.AlreadyUploaded;
        // If the export failed without an error message, the generic NotExported resource key is
        // used. NotifyAsync localizes it because it starts with "Plugins.".
        var error = exported ? null : string.IsNullOrEmpty(result.ErrorMessage) ? "Plugins.MelveVo.Misc.LexwareOffice.Order.NotExported" : result.ErrorMessage;

        return await NotifyAsync(ToOrder(orderId), error, "Plugins.MelveVo.Misc.LexwareOffice.Order.Exported", result.InvoiceNumber);
    }

    [HttpPost]
    [CheckPermission(LexwareOfficePermissions.Edit)]
    public async Task<IActionResult> RefreshStatus(int orderId)
    {
        // The second value is treated as an error text: any non-empty value produces an error
        // notification, and only an empty one shows StatusRefreshed.
        var (_, info) = await _lexwareOfficeService.RefreshStatusManuallyAsync(orderId);

        return await NotifyAsync(ToOrder(orderId), info, "Plugins.MelveVo.Misc.LexwareOffice.Order.StatusRefreshed");
    }

    [HttpPost]
    [CheckPermission(LexwareOfficePermissions.Edit)]
    public async Task<IActionResult> SendDocument(int orderId)
    {
        var (_, error) = await _lexwareOfficeService.SendDocumentManuallyAsync(orderId);

        return await NotifyAsync(ToOrder(orderId), error, "Plugins.MelveVo.Misc.LexwareOffice.Order.DocumentSent");
    }

    [HttpPost]
    [CheckPermission(LexwareOfficePermissions.Edit)]
    public async Task<IActionResult> SendRefund(int refundId)
    {
        // The refund may come back null. The redirect then falls back to orderId 0, which ToOrder
        // turns into the order list.
        var (refund, error) = await _lexwareOfficeService.SendRefundManuallyAsync(refundId);

        return await NotifyAsync(ToOrder(refund?.OrderId ?? 0), error, "Plugins.MelveVo.Misc.LexwareOffice.Refund.Sent");
    }

    [HttpPost]
    [CheckPermission(LexwareOfficePermissions.Edit)]
    public async Task<IActionResult> QueueSelected(ICollection<int> selectedIds)
    {
        // A request with no selection binds to null and is sent as an empty list. The outcome is
        // always a success notification, with the queued and skipped counts as format arguments.
        var (queued, skipped) = await _lexwareOfficeService.QueueOrdersAsync(selectedIds?.ToList() ?? new List<int>(), UploadSource.Manual);

        return await NotifyAsync(ToOrder(0), null, "Plugins.MelveVo.Misc.LexwareOffice.Order.Queued", queued, skipped);
    }

    [HttpPost]
    [CheckPermission(LexwareOfficePermissions.Edit)]
    public async Task<IActionResult> QueueMissing(int? storeId, DateTime createdFrom, DateTime createdTo)
    {
        // SpecifyKind only relabels the dates as UTC without shifting them. The end is moved to
        // midnight after createdTo, so a range that ends on day D covers orders created at any
        // time on D.
        var (queued, skipped) = await _lexwareOfficeService.QueueMissingOrdersAsync(storeId,
            DateTime.SpecifyKind(createdFrom.Date, DateTimeKind.Utc), DateTime.SpecifyKind(createdTo.Date.AddDays(1), DateTimeKind.Utc));

        return await NotifyAsync(ToOrder(0), null, "Plugins.MelveVo.Misc.LexwareOffice.Order.Queued", queued, skipped);
    }

    [CheckPermission(LexwareOfficePermissions.View)]
    public async Task<IActionResult> DownloadInvoicePdf(int orderId)
    {
        // This is a GET guarded by the View permission; on failure it redirects back to the order
        // page.
        return await PdfAsync(await _lexwareOfficeService.GetInvoicePdfAsync(orderId), ToOrder(orderId));
    }

    [CheckPermission(LexwareOfficePermissions.View)]
    public async Task<IActionResult> DownloadCreditNotePdf(int refundId)
    {
        var pdf = await _lexwareOfficeService.GetCreditNotePdfAsync(refundId);
        // The refund is only looked up when the PDF is missing, because the order id is needed
        // only for the failure redirect. On success the 0 is never used, since File is returned.
        var orderId = pdf.Bytes?.Length > 0 ? 0 : (await _lexwareOrderSyncService.GetRefundByIdAsync(refundId))?.OrderId ?? 0;

        return await PdfAsync(pdf, ToOrder(orderId));
    }

    [CheckPermission(LexwareOfficePermissions.ViewLog)]
    public async Task<IActionResult> Log(LexwareLogSearchModel searchModel)
    {
        // An absent or empty query value gives null, meaning no filter. Otherwise the bound id,
        // including 0, is used as a filter.
        var logTypeId = GetFilterId(nameof(searchModel.LogTypeId), searchModel.LogTypeId);
        var logLevelId = GetFilterId(nameof(searchModel.LogLevelId), searchModel.LogLevelId);
        // The search model is prepared first, and the same filters are then used for the list. The
        // list goes into ViewData["Logs"], while the search model is the view's model.
        await _lexwareModelFactory.PrepareLogSearchModelAsync(searchModel, logTypeId, logLevelId);
        ViewData["Logs"] = await _lexwareModelFactory.PrepareLogListModelAsync(searchModel, logTypeId, logLevelId);

        return View(LogViewPath, searchModel);
    }

    #endregion
}

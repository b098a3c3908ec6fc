/*
 * Renders Lexware Office controls into three nopCommerce admin widget zones: the order list
 * buttons, the order details buttons and an order details block showing the order's sync state.
 * Vendor users get nothing, and each zone first checks its own permission. Both order-detail zones
 * read the order from the hook's OrderModel, load settings for that order's store and ask
 * ILexwareOfficeService whether the integration is usable. The block then combines the sync
 * record, refunds and log count into a model built by LexwareModelFactory. Failures after the
 * lookups are caught and yield empty output, logged only when the store's showDebugInfo setting is
 * on.
 */
using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Factories;
using MelveVo.Plugin.Misc.LexwareOffice.Logger;
using MelveVo.Plugin.Misc.LexwareOffice.Models;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Misc.LexwareOffice.Components;

/// <summary>
/// Represents "Lexware Office invoice" view component
/// </summary>
[ViewComponent(Name = "LexwareOffice")]
public class LexwareOfficeViewComponent : NopViewComponent
{
    #region Fields

    private readonly ZENDATRALogger _zendatraLogger;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly ILexwareLogService _logService;
    private readonly ILexwareOfficeService _lexwareOfficeService;
    private readonly ILexwareOrderSyncService _orderSyncService;
    private readonly LexwareModelFactory _modelFactory;
    private readonly IOrderService _orderService;
    private readonly IPermissionService _permissionService;
    private readonly ISettingService _settingService;
    private readonly IStoreService _storeService;
    private readonly IWorkContext _workContext;

    #endregion

    #region Ctor

    public LexwareOfficeViewComponent(ZENDATRALogger zendatraLogger,
        IGenericAttributeService genericAttributeService,
        ILexwareLogService logService,
        ILexwareOfficeService lexwareOfficeService,
        ILexwareOrderSyncService orderSyncService,
        IOrderService orderService,
        IPermissionService permissionService,
        ISettingService settingService,
        IStoreService storeService,
        IWorkContext workContext,
        LexwareModelFactory modelFactory)
    {
        _zendatraLogger = zendatraLogger;
        _genericAttributeService = genericAttributeService;
        _logService = logService;
        _lexwareOfficeService = lexwareOfficeService;
        _orderSyncService = orderSyncService;
        _orderService = orderService;
        _permissionService = permissionService;
        _settingService = settingService;
        _storeService = storeService;
        _workContext = workContext;
        _modelFactory = modelFactory;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Invoke view component
    /// </summary>
    /// <param name="widgetZone">Widget zone name</param>
    /// <param name="additionalData">Additional data passed from the hook</param>
    /// <returns>View component result</returns>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData = null)
    {
        // Vendor accounts see none of these widgets; this is checked before any zone, so no
        // permission or order lookup runs for them.
        if (await _workContext.GetCurrentVendorAsync() is not null)
        {
            return Content(string.Empty);
        }

        //order list buttons
        if (widgetZone.Equals(AdminWidgetZones.OrderListButtons))
        {
            // The list buttons need Edit permission; the view gets no model.
            if (!await _permissionService.AuthorizeAsync(LexwareOfficePermissions.Edit))
            {
                return Content(string.Empty);
            }

            return View(LexwareOfficeDefaults.OrderListButtonsViewComponentViewPageName);
        }

        //order details buttons
        if (widgetZone.Equals(AdminWidgetZones.OrderDetailsButtons))
        {
            // The hook passes the admin OrderModel as additionalData; anything else, or an Id of
            // 0, means there is no saved order to act on, so nothing renders.
            if (additionalData is not OrderModel orderModel || orderModel.Id == 0)
            {
                return Content(string.Empty);
            }

            // Permission, enablement and sync checks for the buttons are done in
            // GetOrderDetailsButtonsAsync.
            return await GetOrderDetailsButtonsAsync(orderModel.Id);
        }

        //order details block
        if (widgetZone.Equals(AdminWidgetZones.OrderDetailsBlock))
        {
            if (additionalData is not OrderModel orderModel || orderModel.Id == 0)
            {
                return Content(string.Empty);
            }

            // The block only needs View; Edit and ViewLog are checked separately below to switch
            // features on inside it.
            if (!await _permissionService.AuthorizeAsync(LexwareOfficePermissions.View))
            {
                return Content(string.Empty);
            }

            var order = await _orderService.GetOrderByIdAsync(orderModel.Id);
            if (order is null)
            {
                return Content(string.Empty);
            }

            // Settings are loaded for the order's own store, not the current admin store, so each
            // order is judged by the configuration of the store it was placed in.
            var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(order.StoreId);
            var isEnabled = _lexwareOfficeService.IsEnabledAndConfigured(settings);

            // From here on any exception is swallowed, so a Lexware failure cannot break the order
            // page; the order and settings lookups above are outside this guard.
            try
            {
                var sync = await _orderSyncService.GetByOrderIdAsync(order.Id);
                // Block visibility: enabled with no sync gives a bare model, disabled with a sync
                // still shows the stored sync data with IsEnabled false, and disabled with no sync
                // shows nothing.
                if (!isEnabled && sync is null)
                {
                    return Content(string.Empty);
                }

                var canEdit = await _permissionService.AuthorizeAsync(LexwareOfficePermissions.Edit);
                var canViewLog = await _permissionService.AuthorizeAsync(LexwareOfficePermissions.ViewLog);
                // Refunds are loaded whether or not a sync record exists, and they feed both the
                // factory call and the loop below.
                var refunds = await _orderSyncService.GetRefundsByOrderIdAsync(order.Id);

                LexwareOrderSyncModel model;
                if (sync is not null)
                {
                    // The store comes from the sync record's StoreId; if that store no longer
                    // exists, the name passed on is null.
                    var store = await _storeService.GetStoreByIdAsync(sync.StoreId);

                    model = await _modelFactory.PrepareSyncModelAsync(sync, order, store?.Name, refunds);
                }
                else
                {
                    // Without a sync record only the order's identifiers are filled; other fields
                    // keep their defaults.
                    model = new LexwareOrderSyncModel
                    {
                        OrderId = order.Id,
                        CustomOrderNumber = order.CustomOrderNumber,
                    };
                }

                model.IsEnabled = isEnabled;
                model.CanEdit = canEdit;
                model.CanViewLog = canViewLog;
                // The log count is queried only for users allowed to see the log; others get 0
                // without calling the log service.
                model.LogCount = canViewLog ? await _logService.CountByOrderAsync(order.Id) : 0;

                foreach (var refund in refunds)
                {
                    // Refund actions are editable only when the user has Edit and the integration
                    // is enabled; with Edit but a disabled integration, each refund is read-only.
                    // When there is no sync record, null is passed as sync.
                    model.Refunds.Add(await _modelFactory.PrepareRefundModelAsync(refund, sync, canEdit && isEnabled));
                }

                //developer mode
                ViewBag.ShowDebugInfo = await _genericAttributeService.GetAttributeAsync<bool>(await _workContext.GetCurrentCustomerAsync(), LexwareOfficeDefaults.ShowDebugInfoAttribute);

                return View(LexwareOfficeDefaults.ViewComponentViewPageName, model);
            }
            catch (Exception exception)
            {
                // Only the store setting controls logging here; without it the error is dropped
                // and the block simply does not appear.
                if (settings.showDebugInfo)
                {
                    await _zendatraLogger.LogMessageAsync($"Lexware Office: error preparing order {orderModel.Id} sidebar block – {exception.Message}");
                }

                return Content(string.Empty);
            }
        }

        // Any other zone this component is invoked for renders nothing.
        return Content(string.Empty);
    }

    /// <summary>
    /// Render buttons on order details page
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <returns>View component result</returns>
    protected virtual async Task<IViewComponentResult> GetOrderDetailsButtonsAsync(int orderId)
    {
        // Buttons need Edit, which is stricter than the View needed for the block.
        if (!await _permissionService.AuthorizeAsync(LexwareOfficePermissions.Edit))
        {
            return Content(string.Empty);
        }

        var order = await _orderService.GetOrderByIdAsync(orderId);
        if (order is null)
        {
            return Content(string.Empty);
        }

        var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(order.StoreId);
        // A disabled or incomplete configuration hides the buttons, even for orders that were
        // synced before.
        if (!_lexwareOfficeService.IsEnabledAndConfigured(settings))
        {
            return Content(string.Empty);
        }

        try
        {
            //show the sync button only for orders without a filed invoice
            var sync = await _orderSyncService.GetByOrderIdAsync(order.Id);
            // Hide the sync button once an invoice exists and its status is Uploaded or Voided.
            // Example: a record with an InvoiceId and Status Uploaded hides it; the same record in
            // any other status, or no record at all, keeps it visible.
            if (sync is not null && !string.IsNullOrEmpty(sync.InvoiceId)
                && (sync.Status == LexwareSyncStatus.Uploaded || sync.Status == LexwareSyncStatus.Voided))
            {
                return Content(string.Empty);
            }

            // The buttons view receives only the order id as its model.
            return View(LexwareOfficeDefaults.ButtonsViewComponentViewPageName, order.Id);
        }
        catch (Exception exception)
        {
            // Same rule as the block: errors are logged only when the store's showDebugInfo
            // setting is on.
            if (settings.showDebugInfo)
            {
                await _zendatraLogger.LogMessageAsync($"Lexware Office: error preparing order {order.Id} buttons – {exception.Message}");
            }

            return Content(string.Empty);
        }
    }

    #endregion
}

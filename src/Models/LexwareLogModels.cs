/*
 * Carries log data between the plugin's admin log screen and its controller: LexwareLogSearchModel
 * holds the filter values and dropdown options of the search form, and LexwareLogListModel returns
 * one page of LexwareLogModel rows for the grid. Each row pairs numeric ids for type and level
 * with their display text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.LexwareOffice.Models;

/// <summary>
/// One grid row; being a record derived from BaseNopEntityModel, it inherits the entity Id.
/// </summary>
public record LexwareLogModel : BaseNopEntityModel
{
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Store")]
    public string StoreName { get; set; }

    /// <summary>
    /// The numeric id sits beside the text in LogType, so code can compare by id while the grid
    /// shows the text; only the text property carries a display name.
    /// </summary>
    public int LogTypeId { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.LogType")]
    public string LogType { get; set; }

    public int LogLevelId { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.LogLevel")]
    public string LogLevel { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.OrderId")]
    public int OrderId { get; set; }

    public string CustomOrderNumber { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Sku")]
    public string Sku { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Message")]
    public string Message { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Details")]
    public string Details { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.CreatedOn")]
    public DateTime CreatedOn { get; set; }
}

public record LexwareLogSearchModel : BaseSearchModel
{
    #region Ctor

    /// <summary>
    /// The option lists start empty rather than null, so a view can enumerate them even before any
    /// options are added.
    /// </summary>
    public LexwareLogSearchModel()
    {
        AvailableStores = new List<SelectListItem>();
        AvailableLogTypes = new List<SelectListItem>();
        AvailableLogLevels = new List<SelectListItem>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Nullable, with the DateNullable editor template, so either end of the date range can stay
    /// unset.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Search.CreatedFrom")]
    [UIHint("DateNullable")]
    public DateTime? CreatedFrom { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Search.CreatedTo")]
    [UIHint("DateNullable")]
    public DateTime? CreatedTo { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Search.Store")]
    public int StoreId { get; set; }
    public IList<SelectListItem> AvailableStores { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Search.LogType")]
    public int LogTypeId { get; set; }
    public IList<SelectListItem> AvailableLogTypes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Search.LogLevel")]
    public int LogLevelId { get; set; }
    public IList<SelectListItem> AvailableLogLevels { get; set; }

    /// <summary>
    /// Nullable, so an empty field binds as null instead of 0.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Search.OrderId")]
    [UIHint("Int32Nullable")]
    public int? OrderId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.Log.Search.SearchText")]
    public string SearchText { get; set; }

    #endregion
}

/// <summary>
/// Adds nothing of its own; paging data and the row collection come from BasePagedListModel.
/// </summary>
public record LexwareLogListModel : BasePagedListModel<LexwareLogModel>
{
}

/*
 * Admin pages for creating, listing, editing and deleting tax mapping records that pair a store,
 * country and customer type with a tax type, tax sub type, note and posting category. The GET form
 * actions build their models through PrepareModelAsync, which fills the dropdowns from stores,
 * countries, the CustomerType enum, the two fixed code arrays and the posting categories fetched
 * for the active store scope. The POST actions reject a mapping with no target value, copy input
 * through SetTaxMapping, which normalises any unrecognised codes, and persist through
 * ILexwareTaxMappingService. The grid endpoint returns JSON for one page, with names resolved per
 * row by PrepareGridModelAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Stores;
using Nop.Services;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Configuration;
using Nop.Services.Stores;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Models.Extensions;
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Models;
using MelveVo.Plugin.Misc.LexwareOffice.Services;

namespace MelveVo.Plugin.Misc.LexwareOffice.Controllers;

public class LexwareOfficeTaxMappingController : BaseAdminController
{
    #region Fields

    /// <summary>
    /// These are the only tax type codes offered in the form and accepted when saving;
    /// SetTaxMapping stores any other submitted value as an empty string. Each code is also
    /// appended to a resource key prefix to get its display name.
    /// </summary>
    private static readonly string[] LexwareTaxTypes =
    {
        "TAX_TYPE_1", "TAX_TYPE_2", "TAX_TYPE_3", "TAX_TYPE_4",
        "TAX_TYPE_5", "TAX_TYPE_6", "TAX_TYPE_7", "TAX_TYPE_8"
    };

    /// <summary>
    /// Sub type codes follow the same rules as the tax types and use the same "TaxTypes." resource
    /// key prefix in GetTaxTypeNameAsync.
    /// </summary>
    private static readonly string[] LexwareTaxSubTypes =
    {
        "TAX_SUB_TYPE_1", "TAX_SUB_TYPE_2", "TAX_SUB_TYPE_3"
    };

    private readonly ICountryService _countryService;
    private readonly ILexwareOfficeService _lexwareOfficeService;
    private readonly ILexwareTaxMappingService _lexwareTaxMappingService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IStoreService _storeService;
    private readonly LexwareOfficePlugin _plugin;

    #endregion

    #region Ctor

    public LexwareOfficeTaxMappingController(ICountryService countryService,
        ILexwareOfficeService lexwareOfficeService,
        ILexwareTaxMappingService taxMappingService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        ISettingService settingService,
        IStoreContext storeContext,
        IStoreService storeService,
        LexwareOfficePlugin plugin)
    {
        _countryService = countryService;
        _lexwareOfficeService = lexwareOfficeService;
        _lexwareTaxMappingService = taxMappingService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _settingService = settingService;
        _storeContext = storeContext;
        _storeService = storeService;
        _plugin = plugin;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// For example, "Edit" resolves to the Edit.cshtml file under the plugin's LexwareTaxMapping
    /// views folder.
    /// </summary>
    private static string GetViewPath(string viewName) => "~/Plugins/MelveVo.Misc.LexwareOffice/Views/LexwareTaxMapping/" + viewName + ".cshtml";

    /// <summary>
    /// Only a non-empty licence message produces an error banner. The page actions call this, but
    /// the JSON grid action does not.
    /// </summary>
    private async Task NotifyLicenseAsync()
    {
        var message = await _plugin.GetMessageAboutLicenceAsync();
        if (!string.IsNullOrEmpty(message))
            _notificationService.ErrorNotification(message);
    }

    /// <summary>
    /// A blank code means the mapping has no tax type restriction, so it is shown with the shared
    /// "Any" text rather than a per-code resource.
    /// </summary>
    private async Task<string> GetTaxTypeNameAsync(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return await _localizationService.GetResourceAsync("Plugins.Misc.LexwareOffice.Any");

        return await _localizationService.GetResourceAsync("Plugins.Misc.LexwareOffice.TaxTypes." + value);
    }

    /// <summary>
    /// Stores and countries get a leading entry with value "0" and the Unknown text, while tax
    /// types, sub types and categories get a leading entry with an empty value and the Any text.
    /// These empty values match what SetTaxMapping and IsEmptyMapping treat as unset.
    /// </summary>
    private async Task PrepareModelAsync(LexwareTaxMappingModel model)
    {
        var unknownText = await _localizationService.GetResourceAsync("Plugins.Misc.LexwareOffice.Unknown");
        var anyText = await _localizationService.GetResourceAsync("Plugins.Misc.LexwareOffice.Any");

        model.AvailableStores.Add(new SelectListItem(unknownText, "0"));
        foreach (var store in await _storeService.GetAllStoresAsync())
            model.AvailableStores.Add(new SelectListItem(store.Name, store.Id.ToString()));

        model.AvailableCountries.Add(new SelectListItem(unknownText, "0"));
        foreach (var country in await _countryService.GetAllCountriesAsync(showHidden: true))
            model.AvailableCountries.Add(new SelectListItem(country.Name, country.Id.ToString()));

        // Unlike the other lists, customer types are assigned rather than appended, rebuilt as new
        // SelectListItem instances from the enum's select list.
        model.AvailableCustomerTypes = (await CustomerType.Any.ToSelectListAsync(false))
            .Select(item => new SelectListItem(item.Text, item.Value))
            .ToList();

        model.AvailableTaxTypes.Add(new SelectListItem(anyText, string.Empty));
        foreach (var taxType in LexwareTaxTypes)
            model.AvailableTaxTypes.Add(new SelectListItem(await GetTaxTypeNameAsync(taxType), taxType));

        model.AvailableTaxSubTypes.Add(new SelectListItem(anyText, string.Empty));
        foreach (var taxSubType in LexwareTaxSubTypes)
            model.AvailableTaxSubTypes.Add(new SelectListItem(await GetTaxTypeNameAsync(taxSubType), taxSubType));

        // Categories are loaded before the Any entry is inserted, so the membership check below
        // compares only real category IDs.
        model.AvailablePostingCategories = await PrepareCategoriesAsync();

        // If the saved category ID is not among the fetched income categories, it is added with
        // its raw ID as the label. The dropdown can then still show and resubmit it, rather than
        // falling back to Any and clearing it on the next save.
        if (!string.IsNullOrWhiteSpace(model.PostingCategoryId)
            && !model.AvailablePostingCategories.Any(item => item.Value == model.PostingCategoryId))
            model.AvailablePostingCategories.Add(new SelectListItem(model.PostingCategoryId, model.PostingCategoryId));

        // Inserting at index 0 keeps Any first, even ahead of the fallback entry added above.
        model.AvailablePostingCategories.Insert(0, new SelectListItem(anyText, string.Empty));
    }

    /// <summary>
    /// Loads the settings for the active store scope and asks the service for posting categories,
    /// showing any returned error as a notification. It keeps only categories whose Type equals the
    /// income type constant, compared case-insensitively, sorted by group and then name. Labels
    /// read "Group - Name", so group "Revenue" with name "Services" becomes "Revenue - Services".
    /// If the group is blank or equal to the name, the label is the name alone.
    /// </summary>
    private async Task<IList<SelectListItem>> PrepareCategoriesAsync()
    {
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(storeId);
        var (categories, error) = await _lexwareOfficeService.GetPostingCategoriesAsync(settings, storeId);
        if (!string.IsNullOrEmpty(error))
            _notificationService.ErrorNotification(error);

        return categories
            .Where(category => string.Equals(category.Type, LexwareOfficeDefaults.IncomePostingCategoryType, StringComparison.InvariantCultureIgnoreCase))
            .OrderBy(category => category.GroupName)
            .ThenBy(category => category.Name)
            .Select(category => new SelectListItem(
                string.IsNullOrWhiteSpace(category.GroupName) || category.GroupName == category.Name ? category.Name : $"{category.GroupName} - {category.Name}",
                category.Id))
            .ToList();
    }

    /// <summary>
    /// Copies form input onto the entity and normalises it. A customer type ID not defined in the
    /// enum becomes 0, and a tax type or sub type not in the arrays becomes empty, so "XYZ" is
    /// stored as "". The note is trimmed and cut to 1000 characters. The posting category ID is
    /// only trimmed and not checked against the category list, and the store and country IDs are
    /// copied as given.
    /// </summary>
    private static void SetTaxMapping(LexwareTaxMapping entity, LexwareTaxMappingModel model)
    {
        entity.StoreId = model.StoreId;
        entity.CountryId = model.CountryId;
        entity.CustomerTypeId = Enum.IsDefined(typeof(CustomerType), model.CustomerTypeId) ? model.CustomerTypeId : 0;
        entity.TaxType = LexwareTaxTypes.Contains(model.TaxType) ? model.TaxType : string.Empty;
        entity.TaxSubType = LexwareTaxSubTypes.Contains(model.TaxSubType) ? model.TaxSubType : string.Empty;
        entity.TaxTypeNote = CommonHelper.EnsureMaximumLength(model.TaxTypeNote?.Trim() ?? string.Empty, 1000);
        entity.PostingCategoryId = model.PostingCategoryId?.Trim() ?? string.Empty;
        entity.DisplayOrder = model.DisplayOrder;
    }

    /// <summary>
    /// Only the four target fields count here. A mapping that sets just store, country, customer
    /// type or display order is still treated as empty and rejected.
    /// </summary>
    private static bool IsEmptyMapping(LexwareTaxMappingModel model)
        => string.IsNullOrWhiteSpace(model.TaxType)
            && string.IsNullOrWhiteSpace(model.TaxSubType)
            && string.IsNullOrWhiteSpace(model.TaxTypeNote)
            && string.IsNullOrWhiteSpace(model.PostingCategoryId);

    /// <summary>
    /// Store and country ID 0 show the Any text, and an ID whose record is not found also falls
    /// back to Any. A blank posting category shows the Unknown constant, while an ID missing from
    /// the passed category list shows the raw ID. Store and country are looked up separately for
    /// each row.
    /// </summary>
    private async Task<LexwareTaxMappingModel> PrepareGridModelAsync(LexwareTaxMapping entity, string anyText, IList<SelectListItem> categories)
    {
        var model = new LexwareTaxMappingModel
        {
            Id = entity.Id,
            StoreId = entity.StoreId,
            StoreName = entity.StoreId == 0 ? anyText : (await _storeService.GetStoreByIdAsync(entity.StoreId))?.Name ?? anyText,
            CountryId = entity.CountryId,
            CountryName = entity.CountryId == 0 ? anyText : (await _countryService.GetCountryByIdAsync(entity.CountryId))?.Name ?? anyText,
            CustomerTypeId = entity.CustomerTypeId,
            CustomerTypeName = await _localizationService.GetLocalizedEnumAsync(entity.CustomerType),
            TaxType = entity.TaxType,
            TaxTypeName = await GetTaxTypeNameAsync(entity.TaxType),
            TaxSubType = entity.TaxSubType,
            TaxSubTypeName = await GetTaxTypeNameAsync(entity.TaxSubType),
            TaxTypeNote = entity.TaxTypeNote,
            PostingCategoryId = entity.PostingCategoryId,
            PostingCategoryName = string.IsNullOrWhiteSpace(entity.PostingCategoryId)
                ? LexwareOfficeDefaults.UnknownText
                : categories.FirstOrDefault(item => item.Value == entity.PostingCategoryId)?.Text ?? entity.PostingCategoryId,
            DisplayOrder = entity.DisplayOrder
        };

        return model;
    }

    #endregion

    #region Methods

    /// <summary>
    /// The GET page only carries the search model with the grid page size; the rows are loaded by
    /// the POST overload below.
    /// </summary>
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> List()
    {
        var model = new LexwareTaxMappingSearchModel();
        model.SetGridPageSize();
        await NotifyLicenseAsync();

        return View(GetViewPath("List"), model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> List(LexwareTaxMappingSearchModel searchModel)
    {
        // The Any text and the categories are fetched once per request and shared by every row,
        // instead of calling the category service for each mapping.
        var anyText = await _localizationService.GetResourceAsync("Plugins.Misc.LexwareOffice.Any");
        var categories = await PrepareCategoriesAsync();
        // The grid sends a 1-based page number, while the service takes a zero-based index, so
        // page 1 becomes index 0.
        var mappings = await _lexwareTaxMappingService.GetAllAsync(searchModel.Page - 1, searchModel.PageSize);
        // PrepareToGridAsync receives a delegate that turns each entity on the page into a grid
        // row through PrepareGridModelAsync.
        var model = await new LexwareTaxMappingListModel().PrepareToGridAsync(searchModel, mappings, () =>
            mappings.SelectAwait(async mapping => await PrepareGridModelAsync(mapping, anyText, categories)));

        return Json(model);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> Create()
    {
        var model = new LexwareTaxMappingModel();
        await PrepareModelAsync(model);
        await NotifyLicenseAsync();

        return View(GetViewPath("Create"), model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> Create(LexwareTaxMappingModel model, bool continueEditing)
    {
        // The error is added under an empty key, so it is reported at model level. It then makes
        // ModelState.IsValid false together with any binding errors.
        if (IsEmptyMapping(model))
            ModelState.AddModelError(string.Empty, await _localizationService.GetResourceAsync("Plugins.Misc.LexwareOffice.TaxMapping.Validation.MappingValue.Required"));

        if (ModelState.IsValid)
        {
            var entity = new LexwareTaxMapping();
            SetTaxMapping(entity, model);
            await _lexwareTaxMappingService.InsertAsync(entity);

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.LexwareOffice.TaxMapping.Saved"));

            // continueEditing is set when the "save-continue" button submits the form, and it
            // leads to the Edit page of the inserted record instead of the list.
            return continueEditing
                ? RedirectToAction(nameof(Edit), new { id = entity.Id })
                : RedirectToAction(nameof(List));
        }

        // The option lists are rebuilt before re-rendering so the form can show the submitted
        // values again with their dropdowns and any error.
        await PrepareModelAsync(model);
        return View(GetViewPath("Create"), model);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> Edit(int id)
    {
        // An unknown ID returns to the list without any notification.
        var entity = await _lexwareTaxMappingService.GetByIdAsync(id);
        if (entity == null)
            return RedirectToAction(nameof(List));

        // Only the raw stored values are copied here; the display names are needed only by the
        // grid, not by the form.
        var model = new LexwareTaxMappingModel
        {
            Id = entity.Id,
            StoreId = entity.StoreId,
            CountryId = entity.CountryId,
            CustomerTypeId = entity.CustomerTypeId,
            TaxType = entity.TaxType,
            TaxSubType = entity.TaxSubType,
            TaxTypeNote = entity.TaxTypeNote,
            PostingCategoryId = entity.PostingCategoryId,
            DisplayOrder = entity.DisplayOrder
        };
        await PrepareModelAsync(model);
        await NotifyLicenseAsync();

        return View(GetViewPath("Edit"), model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> Edit(LexwareTaxMappingModel model, bool continueEditing)
    {
        // The record is looked up before validation, so a deleted or unknown ID returns to the
        // list without running validation.
        var entity = await _lexwareTaxMappingService.GetByIdAsync(model.Id);
        if (entity == null)
            return RedirectToAction(nameof(List));

        if (IsEmptyMapping(model))
            ModelState.AddModelError(string.Empty, await _localizationService.GetResourceAsync("Plugins.Misc.LexwareOffice.TaxMapping.Validation.MappingValue.Required"));

        if (ModelState.IsValid)
        {
            // Every editable field is overwritten from the form; the entity's Id is left
            // unchanged.
            SetTaxMapping(entity, model);
            await _lexwareTaxMappingService.UpdateAsync(entity);

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.LexwareOffice.TaxMapping.Updated"));

            return continueEditing
                ? RedirectToAction(nameof(Edit), new { id = entity.Id })
                : RedirectToAction(nameof(List));
        }

        await PrepareModelAsync(model);
        return View(GetViewPath("Edit"), model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> Delete(int id)
    {
        // As in Edit, an unknown ID returns to the list silently. Otherwise the record is deleted
        // and a success message is queued before the redirect.
        var entity = await _lexwareTaxMappingService.GetByIdAsync(id);
        if (entity == null)
            return RedirectToAction(nameof(List));

        await _lexwareTaxMappingService.DeleteAsync(entity);

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.LexwareOffice.TaxMapping.Deleted"));

        return RedirectToAction(nameof(List));
    }

    #endregion
}

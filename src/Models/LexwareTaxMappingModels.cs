/*
 * Holds the data for one tax mapping row in the admin area. Each row ties a store, a country and a
 * customer type to a tax type, tax sub-type, note, posting category and display order. Store,
 * country and customer type are int ids, while tax type, tax sub-type and posting category are
 * strings, and each has a companion name property. The Available lists hold the dropdown choices
 * for those fields. The search and list records beside it add no members, so they use the base
 * nopCommerce paging and grid behaviour unchanged.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.LexwareOffice.Models;

public record LexwareTaxMappingModel : BaseNopEntityModel
{
    #region Ctor

    /// <summary>
    /// Every dropdown list starts empty rather than null, so code can add items or loop over them
    /// without a null check.
    /// </summary>
    public LexwareTaxMappingModel()
    {
        AvailableStores = new List<SelectListItem>();
        AvailableCountries = new List<SelectListItem>();
        AvailableCustomerTypes = new List<SelectListItem>();
        AvailableTaxTypes = new List<SelectListItem>();
        AvailableTaxSubTypes = new List<SelectListItem>();
        AvailablePostingCategories = new List<SelectListItem>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// The attribute's key is looked up in the nopCommerce locale resources to get the field's
    /// label.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.TaxMapping.Fields.Store")]
    public int StoreId { get; set; }

    /// <summary>
    /// Carries no display-name attribute, unlike the StoreId it sits beside.
    /// </summary>
    public string StoreName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.TaxMapping.Fields.Country")]
    public int CountryId { get; set; }

    public string CountryName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.TaxMapping.Fields.CustomerType")]
    public int CustomerTypeId { get; set; }

    public string CustomerTypeName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.TaxMapping.Fields.TaxType")]
    public string TaxType { get; set; }

    public string TaxTypeName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.TaxMapping.Fields.TaxSubType")]
    public string TaxSubType { get; set; }

    public string TaxSubTypeName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.TaxMapping.Fields.TaxTypeNote")]
    public string TaxTypeNote { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.TaxMapping.Fields.PostingCategoryId")]
    public string PostingCategoryId { get; set; }

    public string PostingCategoryName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LexwareOffice.TaxMapping.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    public IList<SelectListItem> AvailableStores { get; set; }

    public IList<SelectListItem> AvailableCountries { get; set; }

    public IList<SelectListItem> AvailableCustomerTypes { get; set; }

    public IList<SelectListItem> AvailableTaxTypes { get; set; }

    public IList<SelectListItem> AvailableTaxSubTypes { get; set; }

    public IList<SelectListItem> AvailablePostingCategories { get; set; }

    #endregion
}

/// <summary>
/// Adds no filters of its own, so searching uses only the base paging fields.
/// </summary>
public record LexwareTaxMappingSearchModel : BaseSearchModel
{
}

/// <summary>
/// Holds one page of tax mapping rows for the grid.
/// </summary>
public record LexwareTaxMappingListModel : BasePagedListModel<LexwareTaxMappingModel>
{
}

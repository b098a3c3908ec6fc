using Nop.Core;

namespace MelveVo.Plugin.Misc.LexwareOffice.Domain;

/// <summary>
/// Represents a tax rule mapping for a country/customer type combination
/// </summary>
public class LexwareTaxMapping : BaseEntity
{
    /// <summary>
    /// Gets or sets the store identifier (0 for all stores)
    /// </summary>
    public int StoreId { get; set; }

    /// <summary>
    /// Gets or sets the country identifier
    /// </summary>
    public int CountryId { get; set; }

    /// <summary>
    /// Gets or sets the customer type identifier
    /// </summary>
    public int CustomerTypeId { get; set; }

    /// <summary>
    /// Gets or sets the Lexware tax type
    /// </summary>
    public string TaxType { get; set; }

    /// <summary>
    /// Gets or sets the Lexware tax sub type (optional, e.g. intraCommunitySupply)
    /// </summary>
    public string TaxSubType { get; set; }

    /// <summary>
    /// Gets or sets the tax type note (optional)
    /// </summary>
    public string TaxTypeNote { get; set; }

    /// <summary>
    /// Gets or sets the Lexware posting category identifier
    /// </summary>
    public string PostingCategoryId { get; set; }

    /// <summary>
    /// Gets or sets the display order
    /// </summary>
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Gets or sets the customer type
    /// </summary>
    public CustomerType CustomerType
    {
        get => (CustomerType)CustomerTypeId;
        set => CustomerTypeId = (int)value;
    }
}

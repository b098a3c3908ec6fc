// Stand-in for nopCommerce's Nop.Web.Framework.Models.BaseSearchModel: the paging request a DataTables grid posts.
namespace Nop.Web.Framework.Models;

/// <summary>
/// Represents base search model
/// </summary>
public abstract partial record BaseSearchModel : BaseNopModel
{
    #region Ctor

    protected BaseSearchModel()
    {
        //set the default values
        Length = 10;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets a page number (1-based)
    /// </summary>
    public int Page => (Start / Length) + 1;

    /// <summary>
    /// Gets a page size
    /// </summary>
    public int PageSize => Length;

    /// <summary>
    /// Gets or sets the index of the first row of the page
    /// </summary>
    public int Start { get; set; }

    /// <summary>
    /// Gets or sets the number of rows of the page
    /// </summary>
    public int Length { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Set grid page parameters
    /// </summary>
    /// <param name="pageSize">Page size; 0 for the default</param>
    public void SetGridPageSize(int pageSize = 0)
    {
        Start = 0;
        Length = pageSize > 0 ? pageSize : 15;
    }

    #endregion
}

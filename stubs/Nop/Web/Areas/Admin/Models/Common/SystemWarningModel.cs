// Stand-in for nopCommerce's Nop.Web.Areas.Admin.Models.Common.SystemWarningModel: one line of the admin's system warnings.
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Common;

/// <summary>
/// Represents a system warning model
/// </summary>
public partial record SystemWarningModel : BaseNopModel
{
    /// <summary>
    /// Gets or sets the level
    /// </summary>
    public SystemWarningLevel Level { get; set; }

    /// <summary>
    /// Gets or sets the text
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the text is shown as HTML
    /// </summary>
    public bool DontEncode { get; set; }
}

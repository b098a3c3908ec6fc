// Stand-in for nopCommerce's Nop.Web.Framework.Mvc.NullJsonResult (the namespace the plug-in imports).
using Microsoft.AspNetCore.Mvc;

namespace Nop.Web.Framework.Mvc;

/// <summary>
/// Represents a JSON result with no data
/// </summary>
public partial class NullJsonResult : JsonResult
{
    #region Ctor

    public NullJsonResult() : base(null)
    {
    }

    #endregion
}

// Stand-in for nopCommerce's Nop.Web.Areas.Admin.Controllers.BaseAdminController: the base of the admin area's controllers.
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;

namespace Nop.Web.Areas.Admin.Controllers;

/// <summary>
/// Base controller of the admin area; its routes run under the "Admin" area ({area}/{controller}/{action})
/// </summary>
[Area(AreaNames.ADMIN)]
public abstract partial class BaseAdminController : BaseController
{
}

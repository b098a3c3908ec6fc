// Stand-in for nopCommerce's Nop.Web.Framework.Controllers.BaseController: the base of the shop's MVC controllers.
using Microsoft.AspNetCore.Mvc;

namespace Nop.Web.Framework.Controllers;

/// <summary>
/// Base controller
/// </summary>
public abstract partial class BaseController : Controller
{
}

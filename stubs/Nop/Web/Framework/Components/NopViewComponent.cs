// Stand-in for nopCommerce's Nop.Web.Framework.Components.NopViewComponent: the base of the shop's view components.
using Microsoft.AspNetCore.Mvc;

namespace Nop.Web.Framework.Components;

/// <summary>
/// Base class for view components
/// </summary>
public abstract partial class NopViewComponent : ViewComponent
{
}

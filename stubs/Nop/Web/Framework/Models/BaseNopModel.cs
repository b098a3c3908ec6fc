// Stand-in for nopCommerce's Nop.Web.Framework.Models.BaseNopModel: the base of the shop's view models.
namespace Nop.Web.Framework.Models;

/// <summary>
/// Represents base nopCommerce model
/// </summary>
public partial record BaseNopModel
{
}

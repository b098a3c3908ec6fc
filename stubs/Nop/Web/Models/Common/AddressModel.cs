// Stand-in for nopCommerce's Nop.Web.Models.Common.AddressModel (the namespace the plug-in imports).
using Nop.Web.Framework.Models;

namespace Nop.Web.Models.Common;

/// <summary>
/// Represents an address model
/// </summary>
public partial record AddressModel : BaseNopEntityModel
{
}

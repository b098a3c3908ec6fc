// Stand-in for nopCommerce's Nop.Services.Tax.ITaxService (the namespace the plug-in imports): the stand-in computes no taxes,
// the shop's tax figures come with each order.
namespace Nop.Services.Tax;

/// <summary>
/// Tax service
/// </summary>
public partial interface ITaxService
{
}

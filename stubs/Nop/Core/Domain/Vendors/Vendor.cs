// Stand-in for nopCommerce's Nop.Core.Domain.Vendors.Vendor: a vendor (a customer may manage one).
namespace Nop.Core.Domain.Vendors;

/// <summary>
/// Represents a vendor
/// </summary>
public partial class Vendor : BaseEntity
{
}

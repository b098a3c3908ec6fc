// Stand-in for nopCommerce's Nop.Core.Configuration.ISettings: the marker of settings classes stored as Setting rows.
namespace Nop.Core.Configuration;

/// <summary>
/// Setting interface
/// </summary>
public partial interface ISettings
{
}

// Stand-in for nopCommerce's Nop.Core.Domain.StoreInformationSettings (the namespace the plug-in imports).
using Nop.Core.Configuration;

namespace Nop.Core.Domain;

/// <summary>
/// Store information settings
/// </summary>
public partial class StoreInformationSettings : ISettings
{
}

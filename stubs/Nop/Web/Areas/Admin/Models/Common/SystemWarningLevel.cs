// Stand-in for nopCommerce's Nop.Web.Areas.Admin.Models.Common.SystemWarningLevel: the levels of the admin's system warnings.
namespace Nop.Web.Areas.Admin.Models.Common;

/// <summary>
/// Represents a system warning level
/// </summary>
public enum SystemWarningLevel
{
    /// <summary>
    /// Copyright removal key
    /// </summary>
    CopyrightRemovalKey
}

// Stand-in for nopCommerce's Nop.Web.Areas.Admin.Models.Common.SystemWarningCreatedEvent: published while the admin gathers its system warnings.
namespace Nop.Web.Areas.Admin.Models.Common;

/// <summary>
/// Represents an event that occurs when system warnings are created
/// </summary>
public partial class SystemWarningCreatedEvent
{
    #region Ctor

    public SystemWarningCreatedEvent()
    {
        SystemWarnings = new List<SystemWarningModel>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the system warnings; consumers add theirs
    /// </summary>
    public IList<SystemWarningModel> SystemWarnings { get; }

    #endregion
}

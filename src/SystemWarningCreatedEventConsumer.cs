using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.LexwareOffice;

/// <summary>
/// Represents event consumer of the system warning created event
/// </summary>
public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
{
    #region Fields

    private readonly LexwareOfficePlugin _plugin;

    #endregion

    #region Ctor

    public SystemWarningCreatedEventConsumer(LexwareOfficePlugin plugin)
    {
        _plugin = plugin;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Handle system warning created event
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
    {
        //get message about the licence
        var message = await _plugin.GetMessageAboutLicenceAsync();
        if (string.IsNullOrEmpty(message))
            return;

        eventMessage.SystemWarnings.Add(new SystemWarningModel
        {
            Level = SystemWarningLevel.CopyrightRemovalKey,
            Text = $"{PluginLog.SystemName} - {message}",
            DontEncode = true //we don't need to encode this message
        });
    }

    #endregion
}

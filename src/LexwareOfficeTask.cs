/*
 * Runs as a nopCommerce scheduled task that first confirms the plugin is installed, then exports
 * orders through the Lexware service, and finally deletes old integration log records. Each step
 * has its own try/catch that writes to the platform logger, so a failed export still lets log
 * cleanup run.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace MelveVo.Plugin.Misc.LexwareOffice;

public class LexwareOfficeTask : IScheduleTask
{
    private readonly IPluginService _pluginService;
    private readonly ILexwareOfficeService _lexwareOfficeService;
    private readonly ILexwareLogService _logService;
    private readonly ILogger _logger;

    public LexwareOfficeTask(IPluginService pluginService,
        ILexwareOfficeService lexwareOfficeService,
        ILexwareLogService logService,
        ILogger logger)
    {
        _pluginService = pluginService;
        _lexwareOfficeService = lexwareOfficeService;
        _logService = logService;
        _logger = logger;
    }

    public async Task ExecuteAsync()
    {
        try
        {
            // If the lookup throws, or the plugin is missing or not installed, the task returns
            // before any export or cleanup.
            var pluginDescriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);
            if (pluginDescriptor == null || !pluginDescriptor.Installed)
                return;
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"{PluginLog.SystemName} schedule task", ex);
            return;
        }

        try
        {
            await _lexwareOfficeService.ExportOrdersAsync(null, false);
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"{PluginLog.SystemName} schedule task", ex);
        }

        // Runs whether or not the export above threw.
        try
        {
            await _logService.DeleteOldRecordsAsync();
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"{PluginLog.SystemName} log cleanup", ex);
        }
    }
}

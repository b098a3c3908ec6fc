using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;
using Nop.Data;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Represents the activity log of the Lexware Office integration
/// </summary>
public class LexwareLogService : ILexwareLogService
{
    #region Fields

    private readonly IRepository<LexwareLog> _logRepository;
    private readonly ISettingService _settingService;

    #endregion

    #region Ctor

    public LexwareLogService(IRepository<LexwareLog> logRepository,
        ISettingService settingService)
    {
        _logRepository = logRepository;
        _settingService = settingService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Writes a log entry when the log mode of the settings asks for it
    /// </summary>
    /// <param name="settings">Plugin settings (of the store)</param>
    /// <param name="storeId">Store identifier; 0 when the entry has no store context</param>
    /// <param name="type">Log type</param>
    /// <param name="level">Log level</param>
    /// <param name="message">Message</param>
    /// <param name="details">Details (request and response, exception); cut to LexwareOfficeDefaults.MaxLoggedDetailsLength</param>
    /// <param name="orderId">Order identifier; 0 when the entry is not related to an order</param>
    /// <param name="sku">Product SKU; null when the entry is not related to a product</param>
    public virtual async Task LogAsync(LexwareOfficeSettings settings, int storeId, LexwareLogType type, LexwareLogLevel level,
        string message, string details = null, int orderId = 0, string sku = null)
    {
        if (settings is not null && settings.LogMode != IntegrationLogMode.All)
            return;

        await _logRepository.InsertAsync(new LexwareLog
        {
            StoreId = storeId,
            LogType = type,
            LogLevel = level,
            OrderId = orderId,
            Sku = sku,
            Message = message,
            Details = CommonHelper.EnsureMaximumLength(details, LexwareOfficeDefaults.MaxLoggedDetailsLength),
            CreatedOnUtc = DateTime.UtcNow
        });
    }

    /// <summary>
    /// Counts the log entries of an order
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <returns>The number of log entries</returns>
    public virtual async Task<int> CountByOrderAsync(int orderId)
    {
        var logs = await _logRepository.GetAllPagedAsync(query => query.Where(log => log.OrderId == orderId),
            0, 1, true);

        return logs.TotalCount;
    }

    /// <summary>
    /// Deletes the log entries older than the log retention days of the settings (all stores); 0 days keeps every entry
    /// </summary>
    public virtual async Task DeleteOldRecordsAsync()
    {
        var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>();
        if (settings.LogRetentionDays <= 0)
            return;

        var olderThanUtc = DateTime.UtcNow.AddDays(-settings.LogRetentionDays);
        await _logRepository.DeleteAsync(log => log.CreatedOnUtc < olderThanUtc);
    }

    /// <summary>
    /// Searches the log, newest entries first; a null filter matches every entry
    /// </summary>
    /// <param name="createdFromUtc">Created from (UTC)</param>
    /// <param name="createdToUtc">Created to (UTC)</param>
    /// <param name="storeId">Store identifier; null or 0 for all stores</param>
    /// <param name="logTypeId">Log type identifier</param>
    /// <param name="logLevelId">Log level identifier</param>
    /// <param name="orderId">Order identifier; null or 0 for all orders</param>
    /// <param name="text">Text contained in the message, the details or the SKU</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>One page of log entries</returns>
    public virtual async Task<IPagedList<LexwareLog>> SearchLogsAsync(DateTime? createdFromUtc = null, DateTime? createdToUtc = null,
        int? storeId = null, int? logTypeId = null, int? logLevelId = null, int? orderId = null, string text = null,
        int pageIndex = 0, int pageSize = int.MaxValue)
    {
        return await _logRepository.GetAllPagedAsync(query =>
        {
            if (createdFromUtc.HasValue)
                query = query.Where(log => log.CreatedOnUtc >= createdFromUtc.Value);

            if (createdToUtc.HasValue)
                query = query.Where(log => log.CreatedOnUtc <= createdToUtc.Value);

            if (storeId > 0)
                query = query.Where(log => log.StoreId == storeId.Value);

            if (logTypeId.HasValue)
                query = query.Where(log => log.LogTypeId == logTypeId.Value);

            if (logLevelId.HasValue)
                query = query.Where(log => log.LogLevelId == logLevelId.Value);

            if (orderId > 0)
                query = query.Where(log => log.OrderId == orderId.Value);

            if (!string.IsNullOrWhiteSpace(text))
            {
                var searchText = text.Trim();
                query = query.Where(log => (log.Message != null && log.Message.Contains(searchText, StringComparison.InvariantCultureIgnoreCase))
                    || (log.Details != null && log.Details.Contains(searchText, StringComparison.InvariantCultureIgnoreCase))
                    || (log.Sku != null && log.Sku.Contains(searchText, StringComparison.InvariantCultureIgnoreCase)));
            }

            return query.OrderByDescending(log => log.CreatedOnUtc).ThenByDescending(log => log.Id);
        }, pageIndex, pageSize);
    }

    #endregion
}

using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Represents the activity log of the Lexware Office integration
/// </summary>
public interface ILexwareLogService
{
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
    Task LogAsync(LexwareOfficeSettings settings, int storeId, LexwareLogType type, LexwareLogLevel level,
        string message, string details = null, int orderId = 0, string sku = null);

    /// <summary>
    /// Counts the log entries of an order
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <returns>The number of log entries</returns>
    Task<int> CountByOrderAsync(int orderId);

    /// <summary>
    /// Deletes the log entries older than the log retention days of the settings (all stores); 0 days keeps every entry
    /// </summary>
    Task DeleteOldRecordsAsync();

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
    Task<IPagedList<LexwareLog>> SearchLogsAsync(DateTime? createdFromUtc = null, DateTime? createdToUtc = null,
        int? storeId = null, int? logTypeId = null, int? logLevelId = null, int? orderId = null, string text = null,
        int pageIndex = 0, int pageSize = int.MaxValue);
}

using Nop.Core;

namespace MelveVo.Plugin.Misc.LexwareOffice.Domain;

/// <summary>
/// Represents an activity log entry of the Lexware Office integration
/// </summary>
public class LexwareLog : BaseEntity
{
    /// <summary>
    /// Gets or sets the store identifier (0 when the entry has no store context)
    /// </summary>
    public int StoreId { get; set; }

    /// <summary>
    /// Gets or sets the log type identifier
    /// </summary>
    public int LogTypeId { get; set; }

    /// <summary>
    /// Gets or sets the log level identifier
    /// </summary>
    public int LogLevelId { get; set; }

    /// <summary>
    /// Gets or sets the related order identifier (0 when not related to an order)
    /// </summary>
    public int OrderId { get; set; }

    /// <summary>
    /// Gets or sets the related product SKU (null when not related to a product)
    /// </summary>
    public string? Sku { get; set; }

    /// <summary>
    /// Gets or sets the log message
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    /// Gets or sets the optional, larger payload (request/response body, exception details)
    /// </summary>
    public string? Details { get; set; }

    /// <summary>
    /// Gets or sets the date and time of log creation (UTC)
    /// </summary>
    public DateTime CreatedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the log type
    /// </summary>
    public LexwareLogType LogType
    {
        get => (LexwareLogType)LogTypeId;
        set => LogTypeId = (int)value;
    }

    /// <summary>
    /// Gets or sets the log level
    /// </summary>
    public LexwareLogLevel LogLevel
    {
        get => (LexwareLogLevel)LogLevelId;
        set => LogLevelId = (int)value;
    }
}

// Stand-in for nopCommerce's Nop.Core.Domain.Logging.LogLevel: the levels of the shop log.
namespace Nop.Core.Domain.Logging;

/// <summary>
/// Represents a log level
/// </summary>
public enum LogLevel
{
    /// <summary>
    /// Warning
    /// </summary>
    Warning = 30,

    /// <summary>
    /// Error
    /// </summary>
    Error = 40
}

// Stand-in for nopCommerce's Nop.Core.Domain.Logging.LogLevel: the levels of the shop log.
namespace Nop.Core.Domain.Logging;

/// <summary>
/// Represents a log level
/// </summary>
public enum LogLevel
{
    /// <summary>
    /// Debug
    /// </summary>
    Debug = 10,

    /// <summary>
    /// Information
    /// </summary>
    Information = 20,

    /// <summary>
    /// Warning
    /// </summary>
    Warning = 30,

    /// <summary>
    /// Error
    /// </summary>
    Error = 40,

    /// <summary>
    /// Fatal
    /// </summary>
    Fatal = 50
}

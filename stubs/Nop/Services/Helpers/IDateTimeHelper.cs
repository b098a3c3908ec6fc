// Stand-in for nopCommerce's Nop.Services.Helpers.IDateTimeHelper: converts times to the user's time zone.
namespace Nop.Services.Helpers;

/// <summary>
/// Represents a datetime helper
/// </summary>
public partial interface IDateTimeHelper
{
    /// <summary>
    /// Converts the date and time to current user date and time
    /// </summary>
    /// <param name="dt">The date and time to convert</param>
    /// <param name="sourceDateTimeKind">The source datetimekind</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains a DateTime value that represents time that corresponds to the dateTime parameter in customer time zone</returns>
    Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind);
}

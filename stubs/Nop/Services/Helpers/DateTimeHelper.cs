// Stand-in for nopCommerce's Nop.Services.Helpers.DateTimeHelper: the user's time zone is the machine's local time zone.
namespace Nop.Services.Helpers;

/// <summary>
/// Represents a datetime helper
/// </summary>
public partial class DateTimeHelper : IDateTimeHelper
{
    #region Methods

    /// <summary>
    /// Converts the date and time to current user date and time
    /// </summary>
    /// <param name="dt">The date and time to convert</param>
    /// <param name="sourceDateTimeKind">The source datetimekind</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains a DateTime value that represents time that corresponds to the dateTime parameter in customer time zone</returns>
    public virtual Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind)
    {
        dt = DateTime.SpecifyKind(dt, sourceDateTimeKind);
        if (sourceDateTimeKind == DateTimeKind.Local && TimeZoneInfo.Local.IsInvalidTime(dt))
            return Task.FromResult(dt);

        return Task.FromResult(TimeZoneInfo.ConvertTime(dt, TimeZoneInfo.Local));
    }

    #endregion
}

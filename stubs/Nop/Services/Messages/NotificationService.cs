// Stand-in for nopCommerce's Nop.Services.Messages.NotificationService: collects the notifications of a request (scope) in a list the host reads;
// during a request they are also kept in TempData, as nopCommerce does, so that they survive a redirect.
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Logging;

namespace Nop.Services.Messages;

/// <summary>
/// Notification service
/// </summary>
public partial class NotificationService : INotificationService
{
    #region Fields

    /// <summary>
    /// Gets the TempData key of the notifications waiting to be shown
    /// </summary>
    public const string NotificationListKey = "NopNotifications";

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILogger _logger;
    private readonly List<NotifyData> _notifications = new();

    #endregion

    #region Ctor

    public NotificationService(IHttpContextAccessor httpContextAccessor,
        ILogger logger)
    {
        _httpContextAccessor = httpContextAccessor;
        _logger = logger;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets the TempData of the current request
    /// </summary>
    /// <returns>TempData, or null when there is no request</returns>
    protected virtual ITempDataDictionary GetTempData()
    {
        var httpContext = _httpContextAccessor?.HttpContext;
        var factory = httpContext?.RequestServices?.GetService<ITempDataDictionaryFactory>();

        return factory?.GetTempData(httpContext);
    }

    /// <summary>
    /// Read the notifications kept in TempData
    /// </summary>
    /// <param name="tempData">TempData</param>
    /// <returns>Notifications</returns>
    protected static List<NotifyData> ReadTempData(ITempDataDictionary tempData)
    {
        return tempData[NotificationListKey] is string json
            ? JsonSerializer.Deserialize<List<NotifyData>>(json) ?? new List<NotifyData>()
            : new List<NotifyData>();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Display notification
    /// </summary>
    /// <param name="type">Notification type</param>
    /// <param name="message">Message</param>
    /// <param name="encode">A value indicating whether the message should not be HTML encoded</param>
    public virtual void Notification(NotifyType type, string message, bool encode = true)
    {
        var notification = new NotifyData { Type = type, Message = message, Encode = encode };
        _notifications.Add(notification);

        var tempData = GetTempData();
        if (tempData == null)
            return;

        var messages = ReadTempData(tempData);
        messages.Add(notification);
        tempData[NotificationListKey] = JsonSerializer.Serialize(messages);
    }

    /// <summary>
    /// Display success notification
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="encode">A value indicating whether the message should not be HTML encoded</param>
    public virtual void SuccessNotification(string message, bool encode = true)
    {
        Notification(NotifyType.Success, message, encode);
    }

    /// <summary>
    /// Display error notification
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="encode">A value indicating whether the message should not be HTML encoded</param>
    public virtual void ErrorNotification(string message, bool encode = true)
    {
        Notification(NotifyType.Error, message, encode);
    }

    /// <summary>
    /// Display error notification
    /// </summary>
    /// <param name="exception">Exception</param>
    /// <param name="logException">A value indicating whether exception should be logged</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task ErrorNotificationAsync(Exception exception, bool logException = true)
    {
        if (exception == null)
            return;

        if (logException)
            await _logger.ErrorAsync(exception.Message, exception);

        ErrorNotification(exception.Message);
    }

    /// <summary>
    /// Take the notifications waiting to be shown: those kept in TempData by this and earlier (redirected) requests;
    /// without a request, those of this scope. Taken notifications are not shown again.
    /// </summary>
    /// <returns>Notifications</returns>
    public virtual IList<NotifyData> TakeNotifications()
    {
        var tempData = GetTempData();
        if (tempData == null)
        {
            var notifications = _notifications.ToList();
            _notifications.Clear();

            return notifications;
        }

        var messages = ReadTempData(tempData);
        tempData.Remove(NotificationListKey);

        return messages;
    }

    #endregion
}

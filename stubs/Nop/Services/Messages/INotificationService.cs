// Stand-in for nopCommerce's Nop.Services.Messages.INotificationService: the admin's success and error messages.
namespace Nop.Services.Messages;

/// <summary>
/// Notification service interface
/// </summary>
public partial interface INotificationService
{
    /// <summary>
    /// Display success notification
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="encode">A value indicating whether the message should not be HTML encoded</param>
    void SuccessNotification(string message, bool encode = true);

    /// <summary>
    /// Display error notification
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="encode">A value indicating whether the message should not be HTML encoded</param>
    void ErrorNotification(string message, bool encode = true);

    /// <summary>
    /// Display error notification
    /// </summary>
    /// <param name="exception">Exception</param>
    /// <param name="logException">A value indicating whether exception should be logged</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task ErrorNotificationAsync(Exception exception, bool logException = true);
}

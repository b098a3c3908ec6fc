// Stand-in for nopCommerce's Nop.Services.Messages.IMessageTemplateService: the shop's message templates.
using Nop.Core.Domain.Messages;

namespace Nop.Services.Messages;

/// <summary>
/// Message template service
/// </summary>
public partial interface IMessageTemplateService
{
    /// <summary>
    /// Delete a message template
    /// </summary>
    /// <param name="messageTemplate">Message template</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task DeleteMessageTemplateAsync(MessageTemplate messageTemplate);

    /// <summary>
    /// Inserts a message template
    /// </summary>
    /// <param name="messageTemplate">Message template</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task InsertMessageTemplateAsync(MessageTemplate messageTemplate);

    /// <summary>
    /// Gets message templates by the name
    /// </summary>
    /// <param name="messageTemplateName">Message template name</param>
    /// <param name="storeId">Store identifier; pass null to load all records</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the list of message templates</returns>
    Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null);
}

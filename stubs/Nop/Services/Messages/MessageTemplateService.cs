// Stand-in for nopCommerce's Nop.Services.Messages.MessageTemplateService: MessageTemplate rows (the stand-in keeps no store mappings).
using Nop.Core.Domain.Messages;
using Nop.Data;

namespace Nop.Services.Messages;

/// <summary>
/// Message template service
/// </summary>
public partial class MessageTemplateService : IMessageTemplateService
{
    #region Fields

    private readonly IRepository<MessageTemplate> _messageTemplateRepository;

    #endregion

    #region Ctor

    public MessageTemplateService(IRepository<MessageTemplate> messageTemplateRepository)
    {
        _messageTemplateRepository = messageTemplateRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Delete a message template
    /// </summary>
    /// <param name="messageTemplate">Message template</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task DeleteMessageTemplateAsync(MessageTemplate messageTemplate)
    {
        await _messageTemplateRepository.DeleteAsync(messageTemplate);
    }

    /// <summary>
    /// Inserts a message template
    /// </summary>
    /// <param name="messageTemplate">Message template</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task InsertMessageTemplateAsync(MessageTemplate messageTemplate)
    {
        await _messageTemplateRepository.InsertAsync(messageTemplate);
    }

    /// <summary>
    /// Gets message templates by the name
    /// </summary>
    /// <param name="messageTemplateName">Message template name</param>
    /// <param name="storeId">Store identifier; pass null to load all records</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the list of message templates</returns>
    public virtual async Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null)
    {
        if (string.IsNullOrWhiteSpace(messageTemplateName))
            throw new ArgumentException(nameof(messageTemplateName));

        return await _messageTemplateRepository.GetAllAsync(query => query
            .Where(messageTemplate => string.Equals(messageTemplate.Name, messageTemplateName, StringComparison.InvariantCultureIgnoreCase))
            .OrderBy(messageTemplate => messageTemplate.Id));
    }

    #endregion
}

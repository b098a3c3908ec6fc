// Stand-in for nopCommerce's Nop.Services.Messages.WorkflowMessageService: writes QueuedEmail rows (the stand-in sends no mail;
// the queue is the record of what would be sent).
using System.Net;
using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Data;
using Nop.Services.Localization;

namespace Nop.Services.Messages;

/// <summary>
/// Workflow message service
/// </summary>
public partial class WorkflowMessageService : IWorkflowMessageService
{
    #region Fields

    private readonly ILocalizationService _localizationService;
    private readonly IRepository<QueuedEmail> _queuedEmailRepository;

    #endregion

    #region Ctor

    public WorkflowMessageService(ILocalizationService localizationService,
        IRepository<QueuedEmail> queuedEmailRepository)
    {
        _localizationService = localizationService;
        _queuedEmailRepository = queuedEmailRepository;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Replace all of the token key occurrences (%Key%) inside the specified template text with corresponded token values
    /// </summary>
    /// <param name="template">The template with token keys inside</param>
    /// <param name="tokens">The sequence of tokens to use</param>
    /// <param name="htmlEncode">The value indicating whether tokens should be HTML encoded</param>
    /// <returns>Text with all token keys replaces by token value</returns>
    protected static string ReplaceTokens(string template, IEnumerable<Token> tokens, bool htmlEncode)
    {
        if (string.IsNullOrEmpty(template))
            return template;

        foreach (var token in tokens)
        {
            var value = token.Value?.ToString() ?? string.Empty;
            if (htmlEncode && !token.NeverHtmlEncoded)
                value = WebUtility.HtmlEncode(value);

            template = template.Replace($"%{token.Key}%", value, StringComparison.InvariantCultureIgnoreCase);
        }

        return template;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Send notification: the template's subject and body with the tokens replaced, queued as a QueuedEmail row
    /// </summary>
    /// <param name="messageTemplate">Message template</param>
    /// <param name="emailAccount">Email account</param>
    /// <param name="languageId">Language identifier</param>
    /// <param name="tokens">Tokens</param>
    /// <param name="toEmail">Recipient email address</param>
    /// <param name="toName">Recipient name</param>
    /// <param name="attachmentFilePath">Attachment file path</param>
    /// <param name="attachmentFileName">Attachment file name</param>
    /// <param name="replyToEmailAddress">"Reply to" email</param>
    /// <param name="replyToName">"Reply to" name</param>
    /// <param name="fromEmail">Sender email. If specified, then it overrides passed "emailAccount" details</param>
    /// <param name="fromName">Sender name. If specified, then it overrides passed "emailAccount" details</param>
    /// <param name="subject">Subject. If specified, then it overrides subject of a message template</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the queued email identifier</returns>
    public virtual async Task<int> SendNotificationAsync(MessageTemplate messageTemplate,
        EmailAccount emailAccount, int languageId, IList<Token> tokens,
        string toEmail, string toName,
        string attachmentFilePath = null, string attachmentFileName = null,
        string replyToEmailAddress = null, string replyToName = null,
        string fromEmail = null, string fromName = null, string subject = null)
    {
        ArgumentNullException.ThrowIfNull(messageTemplate);
        ArgumentNullException.ThrowIfNull(emailAccount);

        //retrieve localized message template data
        var bcc = await _localizationService.GetLocalizedAsync(messageTemplate, mt => mt.BccEmailAddresses, languageId);
        if (string.IsNullOrEmpty(subject))
            subject = await _localizationService.GetLocalizedAsync(messageTemplate, mt => mt.Subject, languageId);
        var body = await _localizationService.GetLocalizedAsync(messageTemplate, mt => mt.Body, languageId);

        //replace subject and body tokens 
        var subjectReplaced = ReplaceTokens(subject, tokens, false);
        var bodyReplaced = ReplaceTokens(body, tokens, true);

        var email = new QueuedEmail
        {
            From = !string.IsNullOrEmpty(fromEmail) ? fromEmail : emailAccount.Email,
            FromName = !string.IsNullOrEmpty(fromName) ? fromName : emailAccount.DisplayName,
            To = toEmail,
            ToName = CommonHelper.EnsureMaximumLength(toName, 300),
            Bcc = bcc,
            Subject = subjectReplaced,
            Body = bodyReplaced,
            AttachmentFilePath = attachmentFilePath,
            AttachmentFileName = attachmentFileName,
            CreatedOnUtc = DateTime.UtcNow,
            EmailAccountId = emailAccount.Id
        };

        await _queuedEmailRepository.InsertAsync(email);

        return email.Id;
    }

    #endregion
}

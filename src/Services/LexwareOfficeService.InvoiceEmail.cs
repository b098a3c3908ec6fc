/*
 * Sends the customer a notification email with the Lexware invoice PDF attached, using a
 * store-scoped message template, and reports problems as an error text plus a retry flag instead
 * of throwing. The recipient comes from the billing address and falls back to the customer
 * account. The language falls back to the store's first listed language when the customer's is
 * missing or unpublished. The sending account comes from the template's localized setting, then
 * the default account, then the first configured account. Store, order and customer tokens are
 * combined with the invoice number and total taken from the sync record.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Models;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Http;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Tax;
using System.Security.Cryptography;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services
{
    public partial class LexwareOfficeService : ILexwareOfficeService
    {
        /// <summary>
        /// Returns (null, false) after the message is handed to the workflow message service. A
        /// Retryable of true marks a configuration gap that can be fixed before the next attempt;
        /// false marks a gap in the order itself that a retry would not change.
        /// </summary>
        public async Task<(string? ErrorMessage, bool Retryable)> SendOrderSyncNotificationAsync(Order order,
            LexwareOrderSync record,
            string pdfPath,
            string fileName)
        {
            var store = await _storeService.GetStoreByIdAsync(order.StoreId);
            var messageTemplates = await _messageTemplateService.GetMessageTemplatesByNameAsync(LexwareOfficeDefaults.NotificationTemplateSystemName, order.StoreId);
            // If several templates share the system name for this store, only the first is used.
            var messageTemplate = messageTemplates.FirstOrDefault();

            if (messageTemplate == null)
                return ("Lexware Office notification template is missing.", true);

            if (!messageTemplate.IsActive)
                return ("Lexware Office notification template is disabled.", true);

            var billingAddress = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
            // The billing address email takes precedence over the customer account email.
            string? toEmail = billingAddress?.Email;

            if (string.IsNullOrWhiteSpace(toEmail))
            {
                var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
                toEmail = customer?.Email;
            }

            // Not retryable, because a later attempt would find the same missing address on the
            // same order.
            if (string.IsNullOrWhiteSpace(toEmail))
                return ("No recipient email address found for the order.", false);

            var language = await _languageService.GetLanguageByIdAsync(order.CustomerLanguageId);

            // If the store has no languages either, language stays null and languageId below
            // becomes 0.
            if (language is null || !language.Published)
                language = (await _languageService.GetAllLanguagesAsync(storeId: order.StoreId)).FirstOrDefault();

            var languageId = language?.Id ?? 0;

            // The template's email account id can differ per language, so it is read through
            // localization for the chosen language.
            var emailAccountId = await _localizationService.GetLocalizedAsync(messageTemplate, x => x.EmailAccountId, languageId, true, true);
            var emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(emailAccountId);

            if (emailAccount is null)
                emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(_emailAccountSettings.DefaultEmailAccountId) ?? (await _emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();

            if (emailAccount == null)
                return ("No email account configured for Lexware Office notifications.", true);

            var tokens = new List<Token>();
            await _messageTokenProvider.AddStoreTokensAsync(tokens, store, emailAccount, languageId);
            await _messageTokenProvider.AddOrderTokensAsync(tokens, order, languageId);
            await _messageTokenProvider.AddCustomerTokensAsync(tokens, order.CustomerId);
            tokens.Add(new Token("LexwareOffice.Invoice.Number", record.InvoiceNumber ?? string.Empty));
            // The total uses the current culture's decimal separator, e.g. 12.5 becomes "12.50",
            // or "12,50" under a German culture.
            tokens.Add(new Token("LexwareOffice.Invoice.Total", record.InvoiceTotal.ToString("0.00")));

            // Missing name parts leave no stray spaces, e.g. only a last name "Meyer" gives
            // "Meyer", and no billing address gives an empty string.
            var toName = string.Concat(billingAddress?.FirstName, " ", billingAddress?.LastName).Trim();

            await _workflowMessageService.SendNotificationAsync(
                messageTemplate,
                emailAccount,
                languageId,
                tokens,
                toEmail: toEmail,
                toName: toName,
                attachmentFilePath: pdfPath,
                attachmentFileName: fileName);

            return (null, false);
        }
    }
}

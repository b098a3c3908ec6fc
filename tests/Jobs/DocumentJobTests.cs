/*
 * Tests the step that sends a finalized invoice's PDF: attaching it to an order note and e-mailing
 * it to the customer. Each test builds a fixture through Exported.CreateAsync with a settings
 * change. It then drives RunAsync or ProcessSyncRecordAsync and reads back the sync record, order
 * notes, downloads and queued e-mails through job.Get. The first test depends on its order: one
 * run, then finalizing in Lexware, then a second run.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Nop.Core.Domain.Messages;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Media;
using Nop.Services.Orders;
using Xunit;

namespace MelveVo.Plugin.Misc.LexwareOffice.Tests.Jobs;

/// <summary>
/// Job 6: the PDF of the finalized invoice goes to the order notes and to the customer by e-mail
/// </summary>
public class DocumentJobTests
{
    /// <summary>
    /// Returns every queued e-mail row; the tests count and inspect these instead of any delivered
    /// mail.
    /// </summary>
    private static async Task<IList<QueuedEmail>> EmailsAsync(Exported job) => await job.Get<IRepository<QueuedEmail>>().GetAllAsync();

    [Fact]
    public async Task Run_sends_the_invoice_pdf_once_the_draft_is_finalized()
    {
        // Finalizing is off, so the first run must leave the document Pending and queue no e-mail
        // before the draft is finalized.
        await using var job = await Exported.CreateAsync(s => (s.FinalizeInvoices, s.SendInvoiceEmail, s.AddInvoiceToOrderNotes) = (false, true, true));
        await job.Service.RunAsync();
        Assert.Equal(LexwareDocumentStatus.Pending, (await job.RecordAsync()).DocumentStatus);
        Assert.Empty(await EmailsAsync(job));

        // Finalizes the invoice on the fixture's Lexware side so that the next run finds a
        // finished document.
        await job.InLexwareAsync("finalize");
        var run = await job.Service.RunAsync();

        // These PDF bytes are compared with both the note's download and the e-mail attachment
        // file.
        var (pdf, fileName, error) = await job.Service.GetInvoicePdfAsync(job.Order.Id);
        Assert.Equal((1, LexwareDocumentStatus.Sent, "Lexware_Rechnung_RE0001.pdf", null), (run.DocumentsSent, (await job.RecordAsync()).DocumentStatus, fileName, error));
        // Only the invoice note carries a download; Single fails if there are none or several.
        var note = (await job.Get<IOrderService>().GetOrderNotesByOrderIdAsync(job.Order.Id)).Single(n => n.DownloadId > 0);
        Assert.Equal(("Lexware Office invoice RE0001", true), (note.Note, note.DisplayToCustomer));
        Assert.Equal(pdf, (await job.Get<IDownloadService>().GetDownloadByIdAsync(note.DownloadId)).DownloadBinary);
        var email = Assert.Single(await EmailsAsync(job));
        Assert.Equal(("erika@example.com", fileName), (email.To, email.AttachmentFileName));
        Assert.Contains("invoice RE0001 for your order", email.Body);
        Assert.Equal(pdf, await File.ReadAllBytesAsync(email.AttachmentFilePath));
    }

    [Theory]
    [InlineData(false, 1, 0)] //scheduled: the note only, as set
    [InlineData(true, 0, 1)]  //"send document" (behind the licence check): the e-mail even when the settings send none
    public async Task Document_goes_where_the_settings_and_the_button_say(bool manual, int notes, int emails)
    {
        // The note setting is the inverse of manual, so each case expects exactly one of note or
        // e-mail.
        await using var job = await Exported.CreateAsync(s => s.AddInvoiceToOrderNotes = !manual);
        var settings = await job.Get<ISettingService>().LoadSettingAsync<LexwareOfficeSettings>();
        var record = await job.RecordAsync();

        var (sent, _, error) = await job.Service.ProcessSyncRecordAsync(record, settings, job.Service.CreateConnection(settings, 1), null, manual);

        Assert.Equal((true, null, LexwareDocumentStatus.Sent), (sent, error, (await job.RecordAsync()).DocumentStatus));
        Assert.Equal(notes, (await job.Get<IOrderService>().GetOrderNotesByOrderIdAsync(job.Order.Id)).Count(n => n.DownloadId > 0));
        Assert.Equal(emails, (await EmailsAsync(job)).Count);
    }

    [Theory]
    [InlineData(1, LexwareDocumentStatus.Failed, false)]
    [InlineData(3, LexwareDocumentStatus.Caution, true)]
    public async Task Disabled_template_ends_in_a_failed_attempt(int maxAttempts, LexwareDocumentStatus status, bool retried)
    {
        // With one allowed attempt the failure is final (Failed, no retry); with three it becomes
        // Caution with NextAttemptOnUtc in the future.
        await using var job = await Exported.CreateAsync(s => (s.SendInvoiceEmail, s.MaxUploadAttempts) = (true, maxAttempts));
        var template = (await job.Get<IRepository<MessageTemplate>>().GetAllAsync()).Single(t => t.Name == LexwareOfficeDefaults.NotificationTemplateSystemName);
        template.IsActive = false;
        await job.Get<IRepository<MessageTemplate>>().UpdateAsync(template);

        await job.Service.RunAsync();

        var record = await job.RecordAsync();
        // Attempts is 1 in both cases because only one run happens.
        Assert.Equal((status, 1, retried), (record.DocumentStatus, record.Attempts, record.NextAttemptOnUtc > DateTime.UtcNow));
        Assert.Contains("template is disabled", record.LastError);
        // The failure must also be logged as a Document error, and no e-mail may be queued.
        Assert.Contains(await job.Get<IRepository<LexwareLog>>().GetAllAsync(), log => log.LogType == LexwareLogType.Document && log.LogLevel == LexwareLogLevel.Error);
        Assert.Empty(await EmailsAsync(job));
    }
}

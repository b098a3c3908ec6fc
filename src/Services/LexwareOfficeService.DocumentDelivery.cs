/*
 * Delivers a synced invoice PDF for an order, as an order note with an attached download and/or by
 * email. It returns whether any channel delivered, whether the work was deferred, and an error
 * text. The flow is to skip missing orders, decide which channels are wanted, fetch the PDF, and
 * handle retryable, conflict and other failures. The note is written before the email is sent.
 * After a delivery, a log entry and a summary note follow, and the record ends either failed or
 * Sent.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Tax;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;


public partial class LexwareOfficeService
{
  #region Methods
  public async Task<(bool Any, bool Deferred, string? Error)>
    ProcessSyncRecordAsync(
    LexwareOrderSync record,
    LexwareOfficeSettings settings,
    LexwareConnection connection,
    Order? order = null,
    bool manual = false)
  {
    // The order is loaded by id only when the caller did not pass it.
    order = order
        ?? await _orderService.GetOrderByIdAsync(record.OrderId).ConfigureAwait(false);

    // A missing or deleted order marks the document Skipped and returns no error.
    if (order == null || order.Deleted)
    {
      record.DocumentStatus = LexwareDocumentStatus.Skipped;
      await _orderSyncService.UpdateAsync(record).ConfigureAwait(false);

      return (false, false, null);
    }

    // A manual run always emails, whatever the email setting says.
    bool emailWanted = manual || settings.SendInvoiceEmail;
    // A note is wanted only once. An OrderNoteId of 0 means no invoice note has been added yet.
    bool noteWanted = settings.AddInvoiceToOrderNotes
      && record.OrderNoteId == 0;
    if (!emailWanted && !noteWanted)
    {
      // When neither channel is wanted, the document status is None and no PDF is fetched.
      record.DocumentStatus = LexwareDocumentStatus.None;
      await _orderSyncService.UpdateAsync(record).ConfigureAwait(false);
      return (false, false, null);
    }

    var invoice = await GetInvoicePdfAsync(record, connection)
      .ConfigureAwait(false);
    if (invoice.Content == null)
    {
      // Retryable errors only postpone the next attempt and report Deferred. The document status
      // is left unchanged.
      if (invoice.RetryableError)
      {
        record.NextAttemptOnUtc =
          GetPostponeUntilUtc(invoice.RetryAtUtc);
        await _orderSyncService.UpdateAsync(record)
          .ConfigureAwait(false);
        return (false, true, invoice.Error);
      }

      // A conflict sets the invoice status to Skipped and the document to Pending, and returns no
      // error.
      if (invoice.IsConflict)
      {
        record.InvoiceStatus = LexwareInvoiceStatus.Skipped;
        record.DocumentStatus = LexwareDocumentStatus.Pending;
        await _orderSyncService.UpdateAsync(record)
          .ConfigureAwait(false);
        return (false, false, null);
      }

      // Every other PDF error fails the document as retryable.
      await FailDocumentAsync(
          record,
          order,
          settings,
          $"{LexwareOfficeDefaults.SystemName}: {invoice.Error}",
          null,
          retryable: true)
        .ConfigureAwait(false);
      return (false, false, invoice.Error);
    }

    var delivered = new List<string>();

    if (noteWanted)
    {
      // The PDF is stored as a download with the extension split from the file name, so the note
      // can attach it by id.
      var download = new Download
      {
        DownloadGuid = Guid.NewGuid(),
        UseDownloadUrl = false,
        DownloadUrl = string.Empty,
        DownloadBinary = invoice.Content,
        ContentType = "application/pdf",
        Filename = Path.GetFileNameWithoutExtension(invoice.FileName),
        Extension = ".pdf",
        IsNew = true
      };
      await _downloadService.InsertDownloadAsync(download).ConfigureAwait(false);
      var language = await _languageService.GetLanguageByIdAsync(order.CustomerLanguageId).ConfigureAwait(false);
      // The culture is "de" unless a known language culture does not start with "de". Example:
      // "en-GB" gives "en-US". A missing language or culture compares null == false, which is
      // false, and so gives "de".
      string culture = language?.LanguageCulture?
        .StartsWith("de", StringComparison.InvariantCultureIgnoreCase) == false
          ? "en-US"
          : "de";
      // The note is shown to the customer. Its id is saved at once so a later run does not attach
      // the invoice again, even if the email fails.
      record.OrderNoteId = await AddOrderNoteAsync(
          order.Id,
          LexwareDocumentTexts.Format(
              culture,
              LexwareOfficeDefaults.Resources.InvoiceAttached,
              record.InvoiceNumber),
          displayToCustomer: true,
          downloadId: download.Id)
        .ConfigureAwait(false);
      await _orderSyncService.UpdateAsync(record).ConfigureAwait(false);
      delivered.Add("note");
    }

    string? emailError = null;
    bool emailRetryable = false;
    // An email failure does not undo a note already added.
    if (emailWanted)
    {
      (emailError, emailRetryable) = await SendOrderSyncNotificationAsync(
          order,
          record,
          invoice.FilePath!,
          invoice.FileName!)
        .ConfigureAwait(false);
      if (string.IsNullOrEmpty(emailError))
      {
        delivered.Add("email");
      }
    }

    // After any delivery, a log entry and a second order note list the channels used, for example
    // "note, email".
    if (delivered.Any())
    {
      record.DocumentSentOnUtc = DateTime.UtcNow;
      await _logService.LogAsync(settings, record.StoreId,
        LexwareLogType.Info, LexwareLogLevel.Info,
        $"Invoice {record.InvoiceNumber} fertig für Bestellung {order.CustomOrderNumber} ({string.Join(", ", delivered)}).", null,
        orderId: order.Id).ConfigureAwait(false);
      await AddOrderNoteAsync(order.Id,
        $"Invoice {record.InvoiceNumber} ({string.Join(", ", delivered)}).")
          .ConfigureAwait(false);
    }

    // An email error fails the document with the retry flag from the sender. The result still
    // reports true when the note was delivered.
    if (!string.IsNullOrEmpty(emailError))
    {
      await FailDocumentAsync(
          record,
          order,
          settings,
          $"{LexwareOfficeDefaults.SystemName}: {emailError}",
          null,
          retryable: emailRetryable)
          .ConfigureAwait(false);
      return (delivered.Any(), false, emailError);
    }

    // Full success resets the attempt counter and clears the next attempt time.
    record.DocumentStatus = LexwareDocumentStatus.Sent;
    record.Attempts = 0;
    record.NextAttemptOnUtc = null;
    await _orderSyncService.UpdateAsync(record).ConfigureAwait(false);
    return (delivered.Any(), false, null);
  }
  #endregion
}

/*
 * Finishes an order upload in the local sync row: it links a Lexware document to the row, or it
 * marks the row as skipped. LinkUploadedAsync writes the document data into the row, with the
 * details depending on whether the setting is a sales voucher or an invoice. It then logs, adds an
 * order note, requeues refunds skipped for the order, and hands a cancelled order on to
 * HandleOrderCancelledAsync. SkipUncertainRecordAsync first looks for an existing document and
 * links a match, then postpones, fails or skips according to that lookup.
 * ExcludeOwnedByOtherOrdersAsync is the order-row counterpart of the refund filter, and
 * AttachOrderPdfAsync returns a warning text instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services
{
	public partial class LexwareOfficeService : ILexwareOfficeService
	{
		/// <summary>
		/// Returns the candidate document IDs not held by a sync row of another order. An empty or
		/// all-blank input returns an empty list without querying.
		/// </summary>
		protected virtual async Task<IList<string>> ExcludeOwnedByOtherOrdersAsync(IEnumerable<string> documentIds, int orderId)
		{
			List<string> ids = documentIds.Where(id => !string.IsNullOrWhiteSpace(id)).Distinct().ToList();
			if (!ids.Any())
			{
				return ids;
			}
			IList<LexwareOrderSync> rows = await _orderSyncService.GetByInvoiceIdsAsync(ids.ToArray());
			// Ownership is compared without regard to case, while Distinct above is
			// case-sensitive.
			HashSet<string> owned = (from record in rows
				where record.OrderId != orderId
				select record.InvoiceId).ToHashSet(StringComparer.InvariantCultureIgnoreCase);
			return (from id in ids
				where !owned.Contains(id)
				select id).ToList();
		}

		/// <summary>
		/// Returns null when the PDF was uploaded. Otherwise it returns a warning for the caller to
		/// collect. Only a rejected upload is logged here; a too-large file or an exception is
		/// reported only through the returned text.
		/// </summary>
		protected virtual async Task<string> AttachOrderPdfAsync(Order order, LexwareOfficeSettings settings, LexwareConnection connection, string voucherId, string voucherNumber)
		{
			try
			{
				Language orderLanguage = await _languageService.GetLanguageByIdAsync(order.CustomerLanguageId);
				await using MemoryStream stream = new MemoryStream();
				await _pdfService.PrintOrderToPdfAsync(stream, order, orderLanguage);
				byte[] pdf = stream.ToArray();
				if (pdf.Length > LexwareOfficeDefaults.MaxVoucherFileSize)
				{
					return "Order PDF is larger than 5 MB and was not attached to Lexware voucher " + voucherNumber + ".";
				}
				// Invalid file name characters are removed by splitting on them and joining the
				// pieces. For example, "RE/17" becomes "RE17.pdf". When the voucher number is
				// null, the order's custom number is used instead.
				string filename = string.Concat((voucherNumber ?? order.CustomOrderNumber).Split(Path.GetInvalidFileNameChars())) + ".pdf";
				LexwareResponse<LexwareFileUpload> response = await _lexwareHttpClient.UploadVoucherFileAsync(connection, voucherId, pdf, filename);
				if (response.IsSuccess)
				{
					return null;
				}
				await _logService.LogAsync(settings, order.StoreId, LexwareLogType.OrderUpload, LexwareLogLevel.Warning, "PDF for order " + order.CustomOrderNumber + ", voucher " + voucherNumber + " could not be uploaded: " + response.Error, response.FormatDetails(), order.Id);
				return "PDF could not be uploaded to Lexware: " + response.Error;
			}
			catch (Exception ex)
			{
				return "PDF could not be uploaded to Lexware: " + ex.Message;
			}
		}

		/// <summary>
		/// Marks the row Uploaded and clears every retry and uncertainty field, so the row leaves
		/// the upload queue. Warnings from the draft, the PDF and the total check are joined into
		/// the result and the log.
		/// </summary>
		protected virtual async Task<LexwareUploadResult> LinkUploadedAsync(LexwareOrderSync record, Order order, LexwareOfficeSettings settings, LexwareConnection connection, string documentId, LexwareInvoiceDraft draft, LexwareResponse<LexwareCreatedResource> response, bool alreadyExisted)
		{
			List<string> warnings = draft.Warnings.ToList();
			List<string> details = new List<string>();
			if (response != null)
			{
				details.Add(response.FormatDetails());
			}
			record.Status = LexwareSyncStatus.Uploaded;
			record.DocumentType = settings.DocumentType;
			record.InvoiceId = CommonHelper.EnsureMaximumLength(documentId, LexwareOfficeDefaults.MaxIdLength);
			record.TaxType = draft.TaxType;
			record.CurrencyCode = "EUR";
			record.OrganizationId = connection.OrganizationId;
			// Keeps the first upload time when a row is linked again.
			record.UploadedOnUtc ??= DateTime.UtcNow;
			record.Attempts = 0;
			record.LastError = null;
			record.NextAttemptOnUtc = null;
			record.UncertainSinceUtc = null;
			record.UncertainTextHash = null;
			// A sales voucher takes its number, total and contact from the draft, and its status
			// is always set to "open" without reloading it from Lexware.
			if (settings.DocumentType == DocumentType.SalesVoucher)
			{
				record.ContactId = draft.Voucher.ContactId;
				record.InvoiceNumber = CommonHelper.EnsureMaximumLength(draft.Voucher.VoucherNumber, LexwareOfficeDefaults.MaxVoucherNumberLength);
				record.InvoiceStatus = "open";
				record.InvoiceTotal = draft.Voucher.TotalGrossAmount ?? draft.ExpectedTotal;
				record.PaymentStatus = LexwarePaymentStatus.Open;
				record.DocumentStatus = LexwareDocumentStatus.None;
				// Saved before the PDF upload, so a failing attachment cannot lose the link to the
				// document.
				await _orderSyncService.UpdateAsync(record);
				// An already existing voucher gets no PDF, so no file is added to it a second
				// time.
				if (settings.AttachPdfToVoucher && !alreadyExisted)
				{
					string pdfWarning = await AttachOrderPdfAsync(order, settings, connection, documentId, record.InvoiceNumber);
					if (!string.IsNullOrEmpty(pdfWarning))
					{
						warnings.Add(pdfWarning);
					}
				}
			}
			else
			{
				record.ContactId = draft.Invoice.Address?.ContactId;
				// This status is a fallback in case reloading the invoice below fails.
				record.InvoiceStatus = (settings.FinalizeInvoices ? "open" : "draft");
				record.InvoiceTotal = draft.ExpectedTotal;
				var resourceResponse = await _lexwareHttpClient.GetInvoiceAsync(connection, documentId);
				if (resourceResponse.IsSuccess && resourceResponse.Data != null)
				{
					var invoice = resourceResponse.Data;
					record.InvoiceNumber = CommonHelper.EnsureMaximumLength(invoice.VoucherNumber, 100);
					record.InvoiceStatus = (invoice.VoucherStatus ?? record.InvoiceStatus);
					record.InvoiceTotal = invoice.TotalPrice?.TotalGrossAmount ?? record.InvoiceTotal;
					record.ContactId = invoice.Address?.ContactId ?? record.ContactId;
					record.OrganizationId = invoice.OrganizationId ?? record.OrganizationId;
					decimal? totalGrossAmount = invoice.TotalPrice?.TotalGrossAmount;
					if (totalGrossAmount.HasValue)
					{
						decimal total = totalGrossAmount.GetValueOrDefault();
						// An exact decimal comparison, so any difference from the expected total
						// adds a warning, and the invoice is still linked.
						if (total != draft.ExpectedTotal)
						{
							warnings.Add("Lexware calculated a manually created invoice total of " + total.ToString("0.00") + " instead of the expected " + draft.ExpectedTotal.ToString("0.00") + ".");
						}
					}
				}
				else
				{
					warnings.Add("The created invoice could not be loaded again: " + resourceResponse.Error);
				}
				record.PaymentStatus = ToPaymentStatus(record.InvoiceStatus);
				// PendingOrder makes the row due in GetDueDocumentsAsync for the e-mail or order
				// note step. With neither option set, no document work follows.
				record.DocumentStatus = ((settings.SendInvoiceEmail || settings.AddInvoiceToOrderNotes) ? LexwareDocumentStatus.PendingOrder : LexwareDocumentStatus.None);
				await _orderSyncService.UpdateAsync(record);
			}
			string kind = ((settings.DocumentType == DocumentType.SalesVoucher) ? "sales voucher" : "invoice");
			// Without a number, the text shows the status instead, for example "Lexware draft
			// document".
			string number = (string.IsNullOrWhiteSpace(record.InvoiceNumber) ? ("Lexware " + record.InvoiceStatus + " document") : record.InvoiceNumber);
			LexwareUploadResult result = new LexwareUploadResult
			{
				Outcome = (alreadyExisted ? LexwareUploadResult.UploadOutcome.AlreadyUploaded : LexwareUploadResult.UploadOutcome.Uploaded),
				InvoiceId = record.InvoiceId,
				InvoiceNumber = number,
				InvoiceStatus = record.InvoiceStatus,
				InvoiceTotal = record.InvoiceTotal,
				ContactId = record.ContactId,
				RequestJson = response?.RequestBody,
				ResponseJson = response?.Body,
				Warnings = (warnings.Any() ? string.Join(Environment.NewLine, warnings) : null)
			};
			string context = (alreadyExisted ? ("Order " + order.CustomOrderNumber + " already existed in Lexware as " + kind + " " + number + ".") : ("Order " + order.CustomOrderNumber + " was uploaded to Lexware as " + kind + " " + number + " (status " + record.InvoiceStatus + ", total " + record.InvoiceTotal.ToString("0.00") + ", tax type " + record.TaxType + ")."));
			// Linking a document that already existed is logged as a warning even when nothing
			// else went wrong.
			await _logService.LogAsync(settings, order.StoreId, LexwareLogType.OrderUpload, (warnings.Any() || alreadyExisted) ? LexwareLogLevel.Warning : LexwareLogLevel.Information, context + (warnings.Any() ? (" Warnings: " + string.Join(" ", warnings)) : ""), string.Join(Environment.NewLine + Environment.NewLine, details), order.Id);
			await AddOrderNoteAsync(order.Id, "Lexware " + kind + " " + number + " (status: " + record.InvoiceStatus + ", voucherId: " + record.InvoiceId + ").");
			// Refunds skipped for this order get a new try now that the order has a Lexware
			// document.
			await RequeueSkippedRefundsAsync(order.Id);
			if (order.OrderStatus == OrderStatus.Cancelled)
			{
				await HandleOrderCancelledAsync(order);
			}
			return result;
		}

		/// <summary>
		/// Ends the row as Skipped and not retryable, and clears the next attempt so the due
		/// queries no longer return it. Attempts is left unchanged.
		/// </summary>
		protected virtual async Task<LexwareUploadResult> SkipRecordAsync(LexwareOrderSync record, Order order, LexwareOfficeSettings settings, string reason)
		{
			record.Status = LexwareSyncStatus.Skipped;
			record.LastError = CommonHelper.EnsureMaximumLength(reason, 4000);
			record.NextAttemptOnUtc = null;
			await _orderSyncService.UpdateAsync(record);
			await _logService.LogAsync(settings, record.StoreId, LexwareLogType.OrderUpload, LexwareLogLevel.Warning, "Skipped " + GetOrderNumber(order, record) + ": " + reason, null, record.OrderId);
			return new LexwareUploadResult
			{
				Outcome = LexwareUploadResult.UploadOutcome.Skipped,
				ErrorMessage = reason,
				Retryable = false
			};
		}

		/// <summary>
		/// Before skipping a row whose upload state is uncertain, this method checks Lexware for a
		/// document, so an upload that did succeed is linked instead of left without a row.
		/// </summary>
		protected virtual async Task<LexwareUploadResult> SkipUncertainRecordAsync(LexwareOrderSync record, Order order, LexwareOfficeSettings settings, LexwareConnection connection, LexwareInvoiceDraft draft, string blocker)
		{
			if (!string.IsNullOrEmpty(draft.Error))
			{
				return await SkipRecordAsync(record, order, settings, blocker + " — " + draft.Error);
			}
			// A run stop is handled first, so a busy or limited connection postpones the row
			// rather than counting a failure.
			DocumentLookup lookup = await FindExistingDocumentAsync(draft, settings, connection, record, null);
			if (lookup.StopRun)
			{
				return await PostponeAsync(record, order, settings, lookup.Error, lookup.RetryAtUtc);
			}
			if (!string.IsNullOrEmpty(lookup.Error))
			{
				return await FailUploadAsync(record, order, settings, "Order " + order.CustomOrderNumber + ": " + lookup.Error, lookup.Details, LexwareLogType.OrderUpload, retryable: true);
			}
			if (!string.IsNullOrWhiteSpace(lookup.MatchId))
			{
				return await LinkUploadedAsync(record, order, settings, connection, lookup.MatchId, draft, null, alreadyExisted: true);
			}
			// The uncertainty markers are cleared only when no document was found, just before the
			// row is skipped.
			record.UncertainSinceUtc = null;
			record.UncertainTextHash = null;
			return await SkipRecordAsync(record, order, settings, blocker);
		}
	}
}

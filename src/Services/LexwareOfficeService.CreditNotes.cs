/*
 * Sends one refund of an order to Lexware as a credit note against the order's synced invoice. It
 * returns Success as true when the note was recorded, false on failure and null when skipped or
 * postponed. StopRun is true only on connection problems. The invoice is reloaded first, and
 * refunds on paid or paid-off invoices are skipped. A void refund is resized to what other created
 * credit notes leave open. The refund is marked uncertain before the create request. A later run
 * that finds the mark searches for an existing matching note instead of creating a second one.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Core;
using Nop.Core.Domain.Orders;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public partial class LexwareOfficeService : ILexwareOfficeService
{
    protected virtual async Task<(bool? Success, bool StopRun)> SendCreditNoteAsync(
        LexwareRefundSync refund,
        LexwareOrderSync record,
        Order order,
        LexwareOfficeSettings settings,
        LexwareConnection connection,
        IList<LexwareRefundSync> orderRefunds)
    {
        // The invoice is read fresh so that its status and related vouchers are current.
        var invoiceResult = await _lexwareHttpClient.GetInvoiceAsync(connection, record.InvoiceId);
        var invoice = invoiceResult.Data;
        // Connection problems postpone the refund and stop the run. Any other lookup failure fails
        // the refund.
        if (!invoiceResult.IsSuccess || invoice is null)
            if (invoiceResult.IsConnectionProblem)
            {
                await PostponeRefundAsync(refund, settings, invoiceResult.Error, invoiceResult.RetryAtUtc);
                return (null, true);
            }
            else
            {
                await FailRefundAsync(refund, order, settings,
                    $"{nameof(LexwareOfficeService)}: Invoice {record.InvoiceNumber} could not be found, error {invoiceResult.Error}",
                    invoiceResult.FormatDetails(), true);
                return (false, false);
            }

        // The latest invoice status and number are saved before the status checks, so even skipped
        // refunds leave the record current.
        record.InvoiceStatus = invoice.VoucherStatus;
        record.InvoiceNumber = invoice.VoucherNumber ?? record.InvoiceNumber;
        await _orderSyncService.UpdateAsync(record);

        // Statuses are compared in lowercase. Any status other than these two continues to credit
        // note creation.
        switch (invoice.VoucherStatus?.ToLowerInvariant())
        {
            case "paidoff":
                await SkipRefundAsync(refund, order, settings, refund.RefundType == LexwareRefundType.Void
                    ? "The Lexware invoice is already marked as paidOff. Lexware does not allow voiding or creating a credit note for invoices in this status, so the void refund was skipped"
                    : "The Lexware invoice is already marked as paidOff. Lexware does not allow creating a credit note for invoices in this status, so the refund was skipped");
                return (null, false);
            case "paid":
                await SkipRefundAsync(refund, order, settings,
                    $"{nameof(LexwareOfficeService)}: Invoice {record.InvoiceNumber} is paid in Lexware, so the refund was skipped");
                return (null, false);
        }

        // Stays null unless this is a void refund and other credit notes already exist.
        decimal? expectedRemainingTotal = null;
        if (refund.RefundType == LexwareRefundType.Void)
        {
            // Sums the other non-void refunds already created. Example: invoice 100.00 and credits
            // of 30.00 and 20.00 give 50.00 remaining, and the void refund amount becomes 50.00.
            // Credits of 100.00 leave 0 and the void is skipped.
            var existingCreditTotal = orderRefunds
                .Where(item => item.Id != refund.Id && item.RefundType != LexwareRefundType.Void && item.Status == LexwareRefundStatus.Created)
                .Sum(item => item.Amount);
            if (existingCreditTotal > 0)
            {
                // Falls back to the invoice total stored on the sync record when Lexware returns
                // no gross total.
                var invoiceTotal = invoice.TotalPrice?.TotalGrossAmount ?? record.InvoiceTotal;
                expectedRemainingTotal = Math.Round(invoiceTotal - existingCreditTotal, 2, MidpointRounding.AwayFromZero);
                if (expectedRemainingTotal <= 0)
                {
                    await SkipRefundAsync(refund, order, settings,
                        $"{nameof(LexwareOfficeService)}: Invoice {record.InvoiceNumber} is already fully covered by credit notes, so the void refund was skipped");
                    return (null, false);
                }

                refund.Amount = expectedRemainingTotal.Value;
            }
        }

        // The refund's 1-based position among the order's refunds. Example: the third refund gives
        // 3. A refund not in the list gets -1 + 1 = 0, which Math.Max raises to 1.
        var creditIndex = orderRefunds
            .Select(item => item.Id)
            .ToList()
            .IndexOf(refund.Id) + 1;
        var (creditNote, expectedTotal) = _invoiceBuilder.BuildCreditNote(order, settings, invoice, refund,
            Math.Max(1, creditIndex), expectedRemainingTotal);
        if (creditNote.Address is null)
        {
            await FailRefundAsync(refund, order, settings,
                $"{nameof(LexwareOfficeService)}: Unable to create credit note because billing address is missing", null, false);
            return (false, false);
        }

        var details = new List<string>();
        string? creditNoteId = null;
        var linked = false;

        // A previous create request may have reached Lexware without a confirmed id, so a matching
        // note is searched by expected total and introduction first.
        if (refund.UncertainSinceUtc.HasValue)
        {
            var existing = await FindExistingCreditNoteAsync(connection, refund, null, expectedTotal,
                creditNote.Introduction, false);
            if (existing.StopRun)
            {
                await PostponeRefundAsync(refund, settings, existing.Error, existing.RetryAtUtc);
                return (null, true);
            }

            if (!string.IsNullOrEmpty(existing.Error))
            {
                await FailRefundAsync(refund, order, settings,
                    $"{nameof(LexwareOfficeService)}: Previously uncertain credit note could not be verified because {existing.Error}",
                    existing.Details, true);
                return (false, false);
            }

            // A null MatchId means no match, so a new note is created below. The found note counts
            // as linked only if the invoice lists it among its related vouchers.
            creditNoteId = existing.MatchId;
            linked = !string.IsNullOrWhiteSpace(creditNoteId) && (invoice.RelatedVouchers?.Any(item =>
                string.Equals(item.Id, creditNoteId, StringComparison.InvariantCultureIgnoreCase)) ?? false);
        }

        if (string.IsNullOrWhiteSpace(creditNoteId))
        {
            // A new note is linked to the invoice only when no other refund has a linked credit
            // note and the invoice has no credit note voucher at all.
            var noLinkedCreditExists = orderRefunds
                .Any(item => item.Id != refund.Id && item.IsLinked && !string.IsNullOrWhiteSpace(item.CreditNoteId)) != true;
            var noExternalCreditNote = invoice.RelatedVouchers?.Any(item =>
                string.Equals(item.VoucherType, "creditnote", StringComparison.InvariantCultureIgnoreCase)) != true;
            var knownCreditNoteIds = orderRefunds
                .Where(item => item.Id != refund.Id && !string.IsNullOrWhiteSpace(item.CreditNoteId))
                .Select(item => item.CreditNoteId)
                .ToHashSet(StringComparer.InvariantCultureIgnoreCase);
            // An invoice credit note whose id no other refund of this order holds counts as
            // external, and a void refund is then skipped.
            var unknownExternalCreditNote = invoice.RelatedVouchers?.Any(item =>
                string.Equals(item.VoucherType, "creditnote", StringComparison.InvariantCultureIgnoreCase) &&
                !knownCreditNoteIds.Contains(item.Id ?? string.Empty)) == true;
            if (refund.RefundType == LexwareRefundType.Void && unknownExternalCreditNote)
            {
                await SkipRefundAsync(refund, order, settings,
                    $"{nameof(LexwareOfficeService)}: Invoice {record.InvoiceNumber} already has a credit note in Lexware, so the void refund was skipped");
                return (null, false);
            }

            linked = noLinkedCreditExists && noExternalCreditNote;
            // The uncertain mark is saved before the request, so an interrupted call leaves the
            // mark and the next run searches before creating.
            refund.UncertainSinceUtc = DateTime.UtcNow;
            await _orderSyncService.UpdateRefundAsync(refund);
            var response = await _lexwareHttpClient.CreateCreditNoteAsync(connection, creditNote, linked ? record.InvoiceId : null);
            details.Add(response.FormatDetails());
            // When the linked attempt fails with a validation error, one unlinked attempt follows
            // and its details are appended.
            if (!response.IsSuccess && linked && response.IsValidationError)
            {
                linked = false;
                response = await _lexwareHttpClient.CreateCreditNoteAsync(connection, creditNote, null);
                details.Add(response.FormatDetails());
            }

            if (!response.IsSuccess || string.IsNullOrWhiteSpace(response.Data?.Id))
            {
                // The mark is kept when the outcome is uncertain or when the call succeeded
                // without an id. Otherwise it is cleared so the next attempt creates directly.
                var uncertain = response.IsUncertain || response.IsSuccess;
                if (!uncertain)
                    refund.UncertainSinceUtc = null;
                if (response.IsConnectionProblem)
                {
                    await PostponeRefundAsync(refund, settings, response.Error, response.RetryAtUtc);
                    return (null, true);
                }

                var error = response.IsSuccess ? $"{nameof(LexwareOfficeService)}: Lexware did not return a credit note ID" : response.Error ?? "Unknown Lexware error";
                await FailRefundAsync(refund, order, settings, $"{error}{(uncertain ? " Manual verification may be required." : string.Empty)}",
                    string.Join(Environment.NewLine + Environment.NewLine, details), true);
                return (false, false);
            }

            creditNoteId = response.Data.Id;
        }

        // The id is cut to the maximum id length before it is stored.
        refund.CreditNoteId = CommonHelper.EnsureMaximumLength(creditNoteId, LexwareOfficeDefaults.MaxIdLength);
        refund.IsLinked = linked;
        refund.OrganizationId = connection.OrganizationId;
        await _orderSyncService.UpdateRefundAsync(refund);
        // Fetching the number and status is optional. If it fails, the refund still completes and
        // the number stays as it was.
        var creditResponse = await _lexwareHttpClient.GetCreditNoteAsync(connection, creditNoteId);
        if (creditResponse.IsSuccess && creditResponse.Data is not null)
        {
            refund.CreditNoteNumber = CommonHelper.EnsureMaximumLength(creditResponse.Data.VoucherNumber, 100);
            refund.CreditNoteStatus = creditResponse.Data.VoucherStatus;
        }

        // A void refund also moves the order's sync record to Voided.
        if (refund.RefundType == LexwareRefundType.Void)
        {
            record.Status = LexwareSyncStatus.Voided;
            await _orderSyncService.UpdateAsync(record);
        }

        // An unlinked note completes with a warning that it must be linked and confirmed in
        // Lexware by hand.
        var warning = linked ? null : "The Lexware credit note could not be linked to the original invoice and must be linked and confirmed manually in Lexware.";
        await CompleteRefundAsync(refund, order, settings,
            $"{DescribeRefund(refund, order)} via Lexware credit note {refund.CreditNoteNumber} (expected remaining total {expectedTotal:0.00})" +
            (linked ? $" linked to invoice {record.InvoiceNumber}" : string.Empty) + ".",
            string.Join(Environment.NewLine + Environment.NewLine, details), warning);
        return (true, false);
    }
}

/*
 * Looks in Lexware Office for an invoice or sales voucher that matches an order's draft and is not
 * the record's own InvoiceId, so an upload with an uncertain outcome can adopt an existing
 * document instead of creating a duplicate. Sales vouchers are looked up directly by voucher
 * number. Invoices are searched only when the record has UncertainSinceUtc, by paging vouchers in
 * a window around that time, optionally narrowed to the contact, and comparing each candidate's
 * text. Candidates claimed by other orders are removed through ExcludeOwnedByOtherOrdersAsync, and
 * any API failure is returned in the DocumentLookup together with its retry time and stop-run
 * flag.
 */
#nullable enable
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public partial class LexwareOfficeService : ILexwareOfficeService
{
    protected virtual async Task<DocumentLookup> FindExistingDocumentAsync(LexwareInvoiceDraft draft, LexwareOfficeSettings settings, LexwareConnection connection, LexwareOrderSync record, string? contactId)
    {
        DocumentLookup result = new DocumentLookup();
        if (settings.DocumentType == DocumentType.SalesVoucher)
        {
            string? voucherNumber = draft.Voucher?.VoucherNumber;
            // A draft without a voucher number has nothing to search by, so an empty result with
            // no match and no error is returned.
            if (string.IsNullOrWhiteSpace(voucherNumber))
            {
                return result;
            }
            // Carriage returns, line feeds and tabs in the number are replaced by spaces only for
            // the query. The comparison below still uses the unmodified number.
            LexwareResponse<LexwarePage<LexwareVoucherListItem>> response = await _lexwareHttpClient.GetVoucherListAsync(connection, "salesinvoice", "created", new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("voucherNumber", voucherNumber.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ")),
            }, 0);
            // A failed list call fills the error fields and falls through to the final return with
            // no match.
            if (!response.IsSuccess)
            {
                result.Error = response.Error;
                result.Details = response.FormatDetails();
                result.StopRun = response.IsConnectionProblem;
                result.RetryAtUtc = response.RetryAtUtc;
            }
            else
            {
                List<LexwareVoucherListItem> items = response.Data?.Content?.Where(item =>
                {
                    // The record's own document never counts as a duplicate of itself. Ids and
                    // voucher numbers are both compared case-insensitively.
                    if (string.Equals(item.Id, record.InvoiceId, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    return string.Equals(item.VoucherNumber, voucherNumber, StringComparison.OrdinalIgnoreCase);
                }).ToList() ?? new List<LexwareVoucherListItem>();
                // When several vouchers qualify, the first one left after removing those owned by
                // other orders is taken.
                result.MatchId = (await ExcludeOwnedByOtherOrdersAsync(items.Select(item => item.Id), record.OrderId)).FirstOrDefault();
            }
        }
        else
        {
            DateTime? uncertainSinceUtc = record.UncertainSinceUtc;
            // Without UncertainSinceUtc the invoice search is skipped and an empty result is
            // returned.
            if (uncertainSinceUtc.HasValue)
            {
                // The window spans 10 minutes before to 60 minutes after the uncertain moment.
                // Unlike the credit-note search, candidates here are not filtered locally by total
                // or voucher date.
                DateTime windowFromUtc = uncertainSinceUtc.Value.AddMinutes(-10.0);
                DateTime windowToUtc = uncertainSinceUtc.Value.AddMinutes(60.0);
                List<LexwareVoucherListItem> candidates = new List<LexwareVoucherListItem>();
                bool exhausted = false;
                for (int page = 0; page < MaxLookupPages; page++)
                {
                    // The status filter covers draft, open, unchecked, accepted and skipped
                    // vouchers. contactId narrows the query further only when one is given.
                    List<KeyValuePair<string, string>> query = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("voucherDateFrom", LexwareHttpClient.FormatDate(LexwareHttpClient.ToGermanDate(windowFromUtc))),
                        new KeyValuePair<string, string>("voucherDateTo", LexwareHttpClient.FormatDate(LexwareHttpClient.ToGermanDate(windowToUtc))),
                        new KeyValuePair<string, string>("voucherStatus", "draft,open,unchecked,accepted,skipped")
                    };
                    if (!string.IsNullOrWhiteSpace(contactId))
                    {
                        query.Add(new KeyValuePair<string, string>("contactId", contactId));
                    }
                    LexwareResponse<LexwarePage<LexwareVoucherListItem>> listResponse = await _lexwareHttpClient.GetVoucherListAsync(connection, "invoice", "created", query, page);
                    if (!listResponse.IsSuccess)
                    {
                        result.Error = listResponse.Error;
                        result.Details = listResponse.FormatDetails();
                        result.StopRun = listResponse.IsConnectionProblem;
                        result.RetryAtUtc = listResponse.RetryAtUtc;
                        return result;
                    }
                    List<LexwareVoucherListItem> list = listResponse.Data?.Content ?? new List<LexwareVoucherListItem>();
                    candidates.AddRange(list.Where(item => !string.Equals(item.Id, record.InvoiceId, StringComparison.OrdinalIgnoreCase)));
                    // Paging stops when a page is last, the flag is missing, or the page is empty.
                    // Reaching MaxLookupPages without that leaves exhausted false.
                    if (listResponse.Data?.Last != false || !list.Any())
                    {
                        exhausted = true;
                        break;
                    }
                }
                IList<string> ownCandidates = await ExcludeOwnedByOtherOrdersAsync(candidates.Select(item => item.Id), record.OrderId);
                // Text is compared only after a full scan that left at most MaxLookupCandidates
                // candidates, which bounds the number of detail calls made for one lookup.
                if (exhausted && ownCandidates.Count <= MaxLookupCandidates)
                {
                    string expectedIntroduction = NormalizeText(draft.Invoice?.Introduction);
                    string expectedRemark = NormalizeText(draft.Invoice?.Remark);
                    foreach (string id in ownCandidates)
                    {
                        LexwareResponse<LexwareSalesVoucher> detailResponse = await _lexwareHttpClient.GetInvoiceAsync(connection, id);
                        if (!detailResponse.IsSuccess)
                        {
                            result.Error = detailResponse.Error;
                            result.Details = detailResponse.FormatDetails();
                            result.StopRun = detailResponse.IsConnectionProblem;
                            result.RetryAtUtc = detailResponse.RetryAtUtc;
                            return result;
                        }
                        LexwareSalesVoucher? detail = detailResponse.Data;
                        // When the record has UncertainTextHash, the hash of the candidate's
                        // introduction and remark must equal it, compared case-insensitively.
                        // Otherwise both normalized texts must equal the draft's. The first
                        // matching candidate wins.
                        if (detail != null && ((!string.IsNullOrEmpty(record.UncertainTextHash)) ? string.Equals(GetTextHash(detail.Introduction, detail.Remark), record.UncertainTextHash, StringComparison.OrdinalIgnoreCase) : (string.Equals(NormalizeText(detail.Introduction), expectedIntroduction, StringComparison.InvariantCulture) && string.Equals(NormalizeText(detail.Remark), expectedRemark, StringComparison.InvariantCulture))))
                        {
                            result.MatchId = detail.Id;
                            return result;
                        }
                    }
                    return result;
                }
                // Reached when paging did not finish or too many candidates remained, so a match
                // can't be ruled out and Incomplete is used with the uncertainty time.
                return result.Incomplete(record.UncertainSinceUtc.Value);
            }
        }
        return result;
    }
}

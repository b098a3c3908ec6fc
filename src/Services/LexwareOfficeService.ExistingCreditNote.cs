/*
 * Searches Lexware Office for a credit note that an earlier, uncertain attempt may already have
 * created for a refund, so the refund can be bound to that document instead of creating a second
 * one. Vouchers are matched by number and total. Otherwise, vouchers dated in a window around the
 * refund's UncertainSinceUtc are paged through, filtered by total and by ownership of other
 * refunds, and then compared by normalized introduction text against each fetched credit note. Any
 * failed API call ends the lookup with the response's error details through Fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public partial class LexwareOfficeService : ILexwareOfficeService
{
    private async Task<DocumentLookup> FindExistingCreditNoteAsync(LexwareConnection connection, LexwareRefundSync refund, string voucherNumber, decimal expectedTotal, string introduction, bool isVoucher)
    {
        DocumentLookup result = new DocumentLookup();
        if (isVoucher)
        {
            LexwareResponse<LexwarePage<LexwareVoucherListItem>> numberResponse = await this._lexwareHttpClient.GetVoucherListAsync(connection, "", "", [
                new KeyValuePair<string, string>("", voucherNumber.Replace("", "").Replace("", "").Replace("", ""))
            ], 0);
            if (!numberResponse.IsSuccess)
                return result.Fail(numberResponse);
            // Only exact (ordinal) voucher number matches with the same total count, so a listed
            // voucher with the same number but another amount is ignored.
            IEnumerable<string> numberMatches = (numberResponse.Data?.Content ?? [])
                .Where(item => string.Equals(item.VoucherNumber, voucherNumber, StringComparison.Ordinal) && item.TotalAmount == expectedTotal)
                .Select(item => item.Id);
            IList<string> ownNumberMatches = await this.ExcludeOwnedByOtherRefundsAsync(numberMatches, refund.Id);
            // When several vouchers qualify, the first one left after removing those claimed by
            // other refunds is taken.
            result.MatchId = ownNumberMatches.FirstOrDefault();
            return result;
        }

        // Without an uncertainty timestamp the date-window search has no anchor, so an empty
        // result with no match and no error is returned.
        if (!refund.UncertainSinceUtc.HasValue)
            return result;
        // The window runs from 10 minutes before to 60 minutes after the uncertain moment, e.g.
        // 12:00 gives 11:50 to 13:00. Candidates are checked again locally against the exact UTC
        // bounds, and items without a voucher date are dropped.
        DateTime windowFromUtc = refund.UncertainSinceUtc.Value.AddMinutes(-10d);
        DateTime windowToUtc = refund.UncertainSinceUtc.Value.AddMinutes(60d);
        List<LexwareVoucherListItem> candidates = [];
        bool complete = false;
        for (int page = 0; page < MaxLookupPages; page++)
        {
            LexwareResponse<LexwarePage<LexwareVoucherListItem>> listResponse = await this._lexwareHttpClient.GetVoucherListAsync(connection, "", "", [
                new KeyValuePair<string, string>("voucherDateFrom", LexwareHttpClient.FormatDate(LexwareHttpClient.ToGermanDate(windowFromUtc))),
                new KeyValuePair<string, string>("voucherDateTo", LexwareHttpClient.FormatDate(LexwareHttpClient.ToGermanDate(windowToUtc))),
                new KeyValuePair<string, string>("", "")
            ], page);
            if (!listResponse.IsSuccess)
                return result.Fail(listResponse);
            List<LexwareVoucherListItem> items = listResponse.Data?.Content ?? [];
            candidates.AddRange(items.Where(item => item.VoucherDate is { } voucherDate && voucherDate >= windowFromUtc && voucherDate <= windowToUtc && item.TotalAmount == expectedTotal));
            // Paging stops when a page is marked last, the flag is missing, or the page is empty.
            // Running through all MaxLookupPages pages without that leaves complete false.
            if (listResponse.Data?.Last != false || !items.Any())
            {
                complete = true;
                break;
            }
        }

        IList<string> ownCandidates = await this.ExcludeOwnedByOtherRefundsAsync(candidates.Select(item => item.Id), refund.Id);
        // An unfinished scan or more than MaxLookupCandidates candidates gives no reliable answer,
        // so Incomplete with the uncertainty time is returned instead of a match.
        if (!complete || ownCandidates.Count > MaxLookupCandidates)
            return result.Incomplete(refund.UncertainSinceUtc.Value);

        string normalizedIntroduction = NormalizeText(introduction);
        foreach (string candidateId in ownCandidates)
        {
            LexwareResponse<LexwareSalesVoucher> creditNote = await this._lexwareHttpClient.GetCreditNoteAsync(connection, candidateId);
            if (!creditNote.IsSuccess)
                return result.Fail(creditNote);
            // The first candidate whose normalized introduction equals the expected one wins. If
            // none matches, the result carries no match.
            if (string.Equals(NormalizeText(creditNote.Data?.Introduction), normalizedIntroduction, StringComparison.InvariantCulture))
            {
                result.MatchId = candidateId;
                return result;
            }
        }
        return result;
    }
}

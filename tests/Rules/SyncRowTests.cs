/*
 * Tests the row queries of the sync service over rows inserted straight into the repositories. The
 * cases cover which uploads, document sends and refunds are due for a store at a given time,
 * lookups by invoice id, paid rows not yet marked, the admin search, and GetOrCreateAsync. Row
 * builds an order row that is Uploaded in store 1, with no invoice, no document status and no next
 * attempt, unless the test sets those.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Xunit;

namespace MelveVo.Plugin.Misc.LexwareOffice.Tests.Rules;

public class SyncRowTests
{
    /// <summary>
    /// One instant shared by every row and query, so comparisons with the due time are exact.
    /// </summary>
    private static readonly DateTime Now = DateTime.UtcNow;

    private static LexwareOrderSync Row(int orderId, LexwareSyncStatus status = LexwareSyncStatus.Uploaded, int storeId = 1,
        string invoiceId = null, LexwareDocumentStatus document = LexwareDocumentStatus.None, DateTime? next = null) => new()
    {
        OrderId = orderId, StoreId = storeId, Status = status, InvoiceId = invoiceId, DocumentStatus = document,
        NextAttemptOnUtc = next, CreatedOnUtc = Now, UpdatedOnUtc = Now
    };

    private static async Task<ILexwareOrderSyncService> SeedAsync(TestShop shop, params LexwareOrderSync[] rows)
    {
        await shop.Get<IRepository<LexwareOrderSync>>().InsertAsync(rows);
        return shop.Get<ILexwareOrderSyncService>();
    }

    /// <summary>
    /// Order ids joined in the order they were returned, so the expected strings also check the
    /// sort order.
    /// </summary>
    private static string Orders(IEnumerable<LexwareOrderSync> rows) => string.Join(",", rows.Select(row => row.OrderId));

    private static string Orders(IEnumerable<LexwareRefundSync> rows) => string.Join(",", rows.Select(row => row.OrderId));

    [Fact]
    public async Task Due_uploads_are_pending_rows_of_the_store_whose_next_attempt_has_come()
    {
        await using var shop = await TestShop.CreateAsync();
        var service = await SeedAsync(shop,
            Row(1, LexwareSyncStatus.Pending),
            Row(2, LexwareSyncStatus.Pending, next: Now.AddMinutes(-1)),
            Row(3, LexwareSyncStatus.Pending, next: Now.AddHours(1)),
            Row(4, LexwareSyncStatus.Failed),
            Row(5, LexwareSyncStatus.Pending, storeId: 2),
            Row(6, LexwareSyncStatus.Pending));

        // Due means Pending, the same store, and a next attempt that is unset or not later than
        // the given time. Results come in order-id order, and the limit keeps the first two. Two
        // hours later, row 3 is due as well.
        Assert.Equal("1,2,6", Orders(await service.GetDueAsync(1, Now, 10)));
        Assert.Equal("1,2", Orders(await service.GetDueAsync(1, Now, 2)));
        Assert.Equal("1,2,3,6", Orders(await service.GetDueAsync(1, Now.AddHours(2), 10)));
    }

    [Fact]
    public async Task Due_documents_are_uploaded_rows_with_an_invoice_waiting_or_cautioned()
    {
        await using var shop = await TestShop.CreateAsync();
        var service = await SeedAsync(shop,
            Row(1, invoiceId: "i1", document: LexwareDocumentStatus.Pending),
            Row(2, invoiceId: "i2", document: LexwareDocumentStatus.PendingOrder),
            Row(3, invoiceId: "i3", document: LexwareDocumentStatus.Caution, next: Now.AddMinutes(-1)),
            Row(4, invoiceId: "i4", document: LexwareDocumentStatus.Caution, next: Now.AddHours(1)),
            Row(5, invoiceId: "i5", document: LexwareDocumentStatus.Sent),
            Row(6, invoiceId: "i6", document: LexwareDocumentStatus.Failed),
            Row(7, invoiceId: "", document: LexwareDocumentStatus.Pending),
            Row(8, document: LexwareDocumentStatus.Pending),
            Row(9, LexwareSyncStatus.Pending, invoiceId: "i9", document: LexwareDocumentStatus.Pending),
            Row(10, storeId: 2, invoiceId: "i10", document: LexwareDocumentStatus.Pending));

        // Due means an Uploaded row of the store with an invoice id and a document that is
        // Pending, PendingOrder or Caution; a Caution row also waits for its next attempt. Rows
        // that are sent or failed, have a blank or missing invoice id, are still Pending for
        // upload, or belong to store 2 are left out.
        Assert.Equal("1,2,3", Orders(await service.GetDueDocumentsAsync(1, Now, 10)));
    }

    [Fact]
    public async Task Due_refunds_are_pending_refunds_of_the_store_whose_next_attempt_has_come()
    {
        await using var shop = await TestShop.CreateAsync();
        LexwareRefundSync Refund(int orderId, LexwareRefundStatus status, int storeId = 1, DateTime? next = null) =>
            new() { OrderId = orderId, StoreId = storeId, Status = status, NextAttemptOnUtc = next, CreatedOnUtc = Now, UpdatedOnUtc = Now };
        await shop.Get<IRepository<LexwareRefundSync>>().InsertAsync([
            Refund(1, LexwareRefundStatus.Pending),
            Refund(2, LexwareRefundStatus.Pending, next: Now.AddHours(1)),
            Refund(3, LexwareRefundStatus.Created),
            Refund(4, LexwareRefundStatus.Failed),
            Refund(5, LexwareRefundStatus.Pending, storeId: 2),
            Refund(6, LexwareRefundStatus.Pending, next: Now.AddMinutes(-1))]);
        var service = shop.Get<ILexwareOrderSyncService>();

        // Created and failed refunds and store 2 are never due. Refund 2 becomes due once its next
        // attempt, one hour ahead, has passed.
        Assert.Equal("1,6", Orders(await service.GetDueRefundsAsync(1, Now, 10)));
        Assert.Equal("1,2,6", Orders(await service.GetDueRefundsAsync(1, Now.AddHours(2), 10)));
    }

    [Fact]
    public async Task Lookups_by_invoice_id_and_paid_not_marked_rows_find_only_their_rows()
    {
        await using var shop = await TestShop.CreateAsync();
        LexwareOrderSync Paid(int orderId, string invoiceId, int paidDaysAgo, bool marked = false, int storeId = 1)
        {
            var row = Row(orderId, storeId: storeId, invoiceId: invoiceId);
            row.PaymentStatus = LexwarePaymentStatus.Paid;
            row.PaidOnUtc = Now.AddDays(-paidDaysAgo);
            row.MarkedPaidOnUtc = marked ? Now : null;
            return row;
        }
        var open = Row(6, invoiceId: "F");
        open.PaidOnUtc = Now;
        var service = await SeedAsync(shop, Paid(1, "A", 1), Paid(2, "B", 2), Paid(3, "C", 1, marked: true), Paid(4, "D", 40),
            Paid(5, "E", 1, storeId: 2), open, Row(7));

        // Unknown ids are ignored, and an empty list returns nothing. The lookup has no fixed
        // result order, hence the sort.
        Assert.Equal("1,2", Orders((await service.GetByInvoiceIdsAsync(["B", "A", "X"])).OrderBy(row => row.OrderId)));
        Assert.Empty(await service.GetByInvoiceIdsAsync([]));
        // Row 6 has a paid date but no Paid payment status, so it is not picked. Also excluded are
        // row 3, already marked, row 4, paid 40 days ago before the 30-day bound, and row 5 in
        // store 2. The rest come back earliest payment first: 2 then 1.
        Assert.Equal("2,1", Orders(await service.GetPaidNotMarkedAsync(1, Now.AddDays(-30), 10)));
    }

    [Fact]
    public async Task Search_filters_and_pages_newest_first()
    {
        await using var shop = await TestShop.CreateAsync();
        var paid = Row(1, invoiceId: "aaa-1");
        paid.InvoiceNumber = "RE-100";
        paid.PaymentStatus = LexwarePaymentStatus.Paid;
        var other = Row(4, invoiceId: "bbb-4");
        other.InvoiceNumber = "re-101";
        var service = await SeedAsync(shop, paid, Row(2, LexwareSyncStatus.Pending), Row(3, storeId: 2, invoiceId: "ccc"), other);

        // With all creation times equal, the unfiltered result comes back as 4,3,2,1.
        Assert.Equal("4,3,2,1", Orders(await service.SearchAsync()));
        Assert.Equal("4,2,1", Orders(await service.SearchAsync(storeId: 1)));
        Assert.Equal("4,3,1", Orders(await service.SearchAsync(statusId: (int)LexwareSyncStatus.Uploaded)));
        Assert.Equal("1", Orders(await service.SearchAsync(paymentStatusId: (int)LexwarePaymentStatus.Paid)));
        Assert.Equal("3", Orders(await service.SearchAsync(orderId: 3)));
        // The invoice text is trimmed and matched as a substring, ignoring case, against both the
        // invoice number ("Re-10" finds RE-100 and re-101) and the invoice id ("AAA" finds aaa-1).
        Assert.Equal("4,1", Orders(await service.SearchAsync(invoiceText: " Re-10 ")));
        Assert.Equal("1", Orders(await service.SearchAsync(invoiceText: "AAA")));

        // Page index 1 of size 3 holds only the fourth row. TotalCount still counts all 4, and
        // there is no later page.
        var page = await service.SearchAsync(pageIndex: 1, pageSize: 3);
        Assert.Equal("1", Orders(page));
        Assert.Equal((4, false), (page.TotalCount, page.HasNextPage));
    }

    [Fact]
    public async Task GetOrCreate_makes_one_row_per_order_and_then_returns_it()
    {
        await using var shop = await TestShop.CreateAsync();
        var service = shop.Get<ILexwareOrderSyncService>();
        var order = new Order { Id = 42, StoreId = 2 };

        // The second call finds the first row and returns it unchanged, ignoring its own status
        // and source. The row takes its store from the order.
        var created = await service.GetOrCreateAsync(order, LexwareSyncStatus.Pending, UploadSource.Manual);
        var again = await service.GetOrCreateAsync(order, LexwareSyncStatus.Skipped, UploadSource.Event);

        Assert.Equal(created.Id, again.Id);
        Assert.Equal((42, 2, LexwareSyncStatus.Pending, UploadSource.Manual), (again.OrderId, again.StoreId, again.Status, again.LastSource));
        Assert.Single(await service.SearchAsync(orderId: 42));
    }
}

/*
 * Checks how refunds and cancellations made in the shop become credit documents on the API server
 * during the scheduled run. Each test starts from Exported, which connects, places a 2 x 10.00
 * order at 19 % (20.00 net + 3.80 tax = 23.80) and exports it once. Each test then refunds or
 * cancels through the shop's order processing, and some first change the exported document. It
 * then calls RunAsync and compares the refund rows with the server's state.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Orders;
using Nop.Services.Orders;
using Xunit;

namespace MelveVo.Plugin.Misc.LexwareOffice.Tests.Jobs;

/// <summary>
/// An order of 23.80 (2 x 10.00 net, 19 %) exported to the Lexware API stand-in, with the service behind the licence check
/// </summary>
internal sealed record Exported(LexwareServer Server, TestShop Shop, ExportService Service, Order Order) : IAsyncDisposable
{
    /// <summary>
    /// The same service instance that did the export is kept, so later runs use it too.
    /// </summary>
    public static async Task<Exported> CreateAsync(Action<LexwareOfficeSettings> change)
    {
        var (server, shop) = await ExportJobTests.ConnectAsync(change);
        var order = await ExportJobTests.PlaceOrderAsync(shop, "DE", 19, 0, 0, ("SKU-A", 10, 2));
        var service = ActivatorUtilities.CreateInstance<ExportService>(shop.Services);
        await service.ExportAsync(order);
        return new Exported(server, shop, service, order);
    }

    public T Get<T>() => Shop.Get<T>();

    public Task<LexwareOrderSync> RecordAsync() => Get<ILexwareOrderSyncService>().GetByOrderIdAsync(Order.Id);

    public Task<IList<LexwareRefundSync>> RefundsAsync() => Get<ILexwareOrderSyncService>().GetRefundsByOrderIdAsync(Order.Id);

    /// <summary>What a Lexware user does in the app: finalize, pay or void the invoice (or voucher)</summary>
    public async Task InLexwareAsync(string action, string query = "")
    {
        var record = await RecordAsync();
        // The route segment follows the record's document type, so an invoice export goes to
        // invoices/{id} and any other type to vouchers/{id}.
        var kind = record.DocumentType == DocumentType.Invoice ? "invoices" : "vouchers";
        (await Server.StandIn.PostAsync($"{kind}/{record.InvoiceId}/{action}{query}", null)).EnsureSuccessStatusCode();
    }

    /// <summary>
    /// The shop is disposed first. The server goes last, and its disposal clears LEXWARE_API_URL.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await Shop.DisposeAsync();
        await Server.DisposeAsync();
    }
}

/// <summary>
/// Job 4: refunds and cancellations reach the plug-in as shop events and become credit documents in the scheduled run
/// </summary>
public class RefundJobTests
{
    /// <summary>
    /// Turns on refund sync and voiding of cancelled orders together with the chosen document type.
    /// </summary>
    private static Task<Exported> ExportAsync(DocumentType type = DocumentType.Invoice) =>
        Exported.CreateAsync(s => (s.DocumentType, s.SyncRefunds, s.VoidCancelledOrders) = (type, true, true));

    [Theory]
    [InlineData(DocumentType.Invoice, "GS0001", "GS0002", "creditNotes")]
    [InlineData(DocumentType.SalesVoucher, "1-R1", "1-R2", "vouchers")]
    public async Task Refund_and_cancellation_become_credit_documents(DocumentType type, string first, string second, string list)
    {
        await using var job = await ExportAsync(type);
        await job.Get<IOrderProcessingService>().PartiallyRefundOfflineAsync(job.Order, 5);
        // After a partial refund of 5.00, cancelling leaves 23.80 - 5.00 = 18.80 to be voided,
        // which becomes the second credit document.
        await job.Get<IOrderProcessingService>().CancelOrderAsync(job.Order, false);

        var run = await job.Service.RunAsync();

        var refunds = await job.RefundsAsync();
        Assert.Equal((2, 0), (run.RefundsCreated, run.RefundsFailed));
        Assert.Equal([(LexwareRefundType.Partial, 5m, first), (LexwareRefundType.Void, 18.80m, second)],
            refunds.Select(r => (r.RefundType, r.Amount, r.CreditNoteNumber)));
        Assert.All(refunds, r => Assert.Equal(LexwareRefundStatus.Created, r.Status));
        Assert.Equal(LexwareSyncStatus.Voided, (await job.RecordAsync()).Status);
        // Only the last two documents in the list are read, because in the voucher case the same
        // list also holds the exported sales voucher. The amounts sit under salesVoucher for
        // credit notes and under bookkeepingVoucher for vouchers.
        var documents = (await job.Server.StateAsync())[list].AsArray().TakeLast(2).Select(d => d["salesVoucher"] ?? d["bookkeepingVoucher"]);
        Assert.Equal([5m, 18.80m], documents.Select(d => (decimal)(d["totalPrice"]?["totalGrossAmount"] ?? d["totalGrossAmount"])));

        var (pdf, fileName, _) = await job.Service.GetCreditNotePdfAsync(refunds[0].Id);
        // Voucher credits are expected to be of type salescreditnote and to return no PDF, so the
        // linking checks below apply only to invoices.
        if (type == DocumentType.SalesVoucher)
        {
            Assert.All(documents, d => Assert.Equal("salescreditnote", (string)d["type"]));
            Assert.Null(pdf);
            return;
        }

        Assert.True(refunds[0].IsLinked);
        Assert.Equal((string)documents.First()["relatedVouchers"][0]["id"], (await job.RecordAsync()).InvoiceId);
        // Latin1 maps each byte to one character, so the raw PDF bytes can be searched for the
        // number as text.
        Assert.Contains("GS0001", Encoding.Latin1.GetString(pdf));
        Assert.EndsWith("GS0001.pdf", fileName);
    }

    [Fact]
    public async Task Full_credit_note_keeps_the_text_lines_of_the_invoice()
    {
        await using var job = await ExportAsync();
        var invoice = (await job.Server.StateAsync())["invoices"][0]["salesVoucher"];
        // The exported invoice is copied with an extra text line and posted as a new finalized
        // invoice. The record is then pointed at this new invoice, so the credit note is built
        // from it.
        invoice["lineItems"].AsArray().Add(new JsonObject { ["type"] = "text", ["name"] = "Hinweis", ["description"] = "Lieferung in zwei Paketen" });
        var created = await (await job.Server.Api.PostAsJsonAsync("invoices?finalize=true", invoice)).Content.ReadFromJsonAsync<JsonObject>();
        var record = await job.RecordAsync();
        record.InvoiceId = (string)created["id"];
        await job.Get<ILexwareOrderSyncService>().UpdateAsync(record);
        // Refunding the whole 23.80 makes the refund Full.
        await job.Get<IOrderProcessingService>().PartiallyRefundOfflineAsync(job.Order, 23.80m);

        await job.Service.RunAsync();

        Assert.Equal((LexwareRefundType.Full, LexwareRefundStatus.Created), (await job.RefundsAsync()).Select(r => (r.RefundType, r.Status)).Single());
        var text = (await job.Server.StateAsync())["creditNotes"][0]["salesVoucher"]["lineItems"].AsArray().Last();
        // The text line is expected to keep its type and name and to have no unit price.
        Assert.Equal(("text", "Hinweis", null), ((string)text["type"], (string)text["name"], text["unitPrice"]));
    }

    /// <summary>
    /// The amounts are doubles because attribute arguments cannot be decimal; they are cast back in
    /// the loop. In both cases the refunds reach 23.80: one full refund of 23.80, or 5.00 + 18.80.
    /// The cancellation adds no void in the first case and only a skipped Void row in the second.
    /// </summary>
    [Theory]
    [InlineData(new[] { 23.80 }, new[] { LexwareRefundType.Full }, new[] { LexwareRefundStatus.Created })]
    [InlineData(new[] { 5.00, 18.80 }, new[] { LexwareRefundType.Partial, LexwareRefundType.Partial, LexwareRefundType.Void },
        new[] { LexwareRefundStatus.Created, LexwareRefundStatus.Created, LexwareRefundStatus.Skipped })]
    public async Task Cancellation_after_refunds_of_the_whole_total_is_not_voided_again(double[] amounts, LexwareRefundType[] types,
        LexwareRefundStatus[] statuses)
    {
        await using var job = await ExportAsync();
        foreach (var amount in amounts)
            await job.Get<IOrderProcessingService>().PartiallyRefundOfflineAsync(job.Order, (decimal)amount);
        await job.Get<IOrderProcessingService>().CancelOrderAsync(job.Order, false);

        await job.Service.RunAsync();

        var refunds = await job.RefundsAsync();
        Assert.Equal(types, refunds.Select(r => r.RefundType));
        Assert.Equal(statuses, refunds.Select(r => r.Status));
    }

    [Theory]
    [InlineData("pay", LexwareRefundStatus.Skipped, "is paid in Lexware", 0)]
    [InlineData("void", LexwareRefundStatus.Created, "could not be linked", 0)]
    [InlineData("unknown", LexwareRefundStatus.Pending, "could not be found", 1)]
    public async Task Refund_of_an_invoice_changed_in_Lexware(string change, LexwareRefundStatus status, string error, int attempts)
    {
        await using var job = await ExportAsync();
        // With "unknown", the record is pointed at a random id the server does not hold. The other
        // cases pay or void the exported invoice on the server first.
        if (change == "unknown")
        {
            var record = await job.RecordAsync();
            record.InvoiceId = Guid.NewGuid().ToString();
            await job.Get<ILexwareOrderSyncService>().UpdateAsync(record);
        }
        else
            await job.InLexwareAsync(change);
        await job.Get<IOrderProcessingService>().PartiallyRefundOfflineAsync(job.Order, 5);

        await job.Service.RunAsync();

        var refund = (await job.RefundsAsync()).Single();
        Assert.Equal((status, attempts), (refund.Status, refund.Attempts));
        Assert.Contains(error, refund.LastError);
        // Only the pending case, with one counted attempt, must be scheduled more than four
        // minutes ahead. With no next attempt set, the lifted comparison is false, which matches
        // the cases with no attempts.
        Assert.Equal(attempts == 1, refund.NextAttemptOnUtc > DateTime.UtcNow.AddMinutes(4));
    }
}

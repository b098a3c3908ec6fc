using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Nop.Core.Domain.Payments;
using Nop.Services.Orders;
using Xunit;

namespace MelveVo.Plugin.Misc.LexwareOffice.Tests.Jobs;

/// <summary>
/// Job 5: what a Lexware user does to the invoice reaches the sync row through the order page's refresh and the scheduled run
/// </summary>
public class StatusJobTests
{
    [Theory]
    [InlineData(DocumentType.Invoice, false, "finalize", false, "open", "RE0001")]
    [InlineData(DocumentType.Invoice, true, "pay", true, "paid", "RE0001")]
    [InlineData(DocumentType.Invoice, true, "void", true, "voided", "RE0001")]
    [InlineData(DocumentType.SalesVoucher, true, "pay", false, "paid", "1")]
    public async Task Change_in_Lexware_updates_the_sync_row(DocumentType type, bool finalize, string action, bool run, string status, string number)
    {
        await using var job = await Exported.CreateAsync(s => (s.DocumentType, s.FinalizeInvoices) = (type, finalize));
        await job.InLexwareAsync(action);

        var error = run
            ? (await job.Service.RunAsync()).Errors.FirstOrDefault()
            : (await job.Service.RefreshStatusManuallyAsync(job.Order.Id)).Info;

        var record = await job.RecordAsync();
        Assert.Null(error);
        Assert.Equal((status, number, 23.80m), (record.InvoiceStatus, record.InvoiceNumber, record.InvoiceTotal));
    }

    /// <summary>
    /// The status step records a paid invoice as PaymentStatus.Paid only through ToPaymentStatus, which compares hidden texts;
    /// the row is given that state here, as a run that saw the invoice paid leaves it, and the run marks the order paid from it
    /// </summary>
    [Theory]
    [InlineData(LexwarePaymentItemTypes.ManualPayment, true, true, true)]
    [InlineData(LexwarePaymentItemTypes.FullChargeOff, true, false, true)]
    [InlineData(LexwarePaymentItemTypes.PaymentDifference, true, false, false)] //no money received yet: checked again in later runs
    [InlineData(LexwarePaymentItemTypes.ManualPayment, false, false, false)]
    public async Task Run_marks_the_order_paid_only_for_a_real_payment(string paymentItemType, bool markOrdersPaid, bool marked, bool done)
    {
        await using var job = await Exported.CreateAsync(s => s.MarkOrdersPaid = markOrdersPaid);
        job.Order.PaymentStatus = PaymentStatus.Pending;
        await job.Get<IOrderService>().UpdateOrderAsync(job.Order);
        await job.InLexwareAsync("pay", "?paymentItemType=" + paymentItemType);
        var record = await job.RecordAsync();
        (record.InvoiceStatus, record.PaymentStatus, record.PaidOnUtc) = ("paid", LexwarePaymentStatus.Paid, DateTime.UtcNow);
        await job.Get<ILexwareOrderSyncService>().UpdateAsync(record);

        var run = await job.Service.RunAsync();

        Assert.Equal(marked ? 1 : 0, run.OrdersMarkedPaid);
        Assert.Equal(marked ? PaymentStatus.Paid : PaymentStatus.Pending, (await job.Get<IOrderService>().GetOrderByIdAsync(job.Order.Id)).PaymentStatus);
        Assert.Equal(done, (await job.RecordAsync()).MarkedPaidOnUtc.HasValue);
    }
}

/*
 * Tests the export rules of LexwareOfficeService. The blocker decides whether an order may go out
 * from a given upload source, the scan filters must agree with the blocker, and the retry
 * bookkeeping runs after a failed attempt. The same file also covers how order events and manual
 * queueing create or reset sync rows. Pure rules are reached through ExportRules' static wrappers,
 * so no service needs to be built. The event and queue tests run the real service in a TestShop
 * whose settings EnableAsync has saved.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Configuration;
using Xunit;

namespace MelveVo.Plugin.Misc.LexwareOffice.Tests.Rules;

/// <summary>
/// Test-only access to the protected export rules of LexwareOfficeService
/// </summary>
public abstract class ExportRules : LexwareOfficeService
{
    /// <summary>
    /// The class is abstract and its constructor private, so it is never instantiated. Only its
    /// static wrappers are used, and the 24 nulls fill the base constructor's parameters without
    /// building any dependency.
    /// </summary>
    private ExportRules() : base(null, null, null, null, null, null, null, null, null, null, null, null,
        null, null, null, null, null, null, null, null, null, null, null, null) { }

    /// <summary>
    /// Returns a reason text when the order may not be exported from that source; null means it may
    /// be exported.
    /// </summary>
    public static string Blocker(Order order, LexwareOfficeSettings settings, UploadSource source) => GetExportBlocker(order, settings, source);

    /// <summary>
    /// Order, payment and shipping status ids for the scheduled scan; a null shipping list puts no
    /// limit on shipping status.
    /// </summary>
    public static (List<int> Os, List<int> Ps, List<int> Ss) Filters(LexwareOfficeSettings settings) => GetTriggerFilters(settings);

    /// <summary>
    /// Returns true when the failure gives the row up; false means another attempt is scheduled.
    /// </summary>
    public static bool Fail(LexwareOrderSync record, LexwareOfficeSettings settings, string error, bool retryable) =>
        RegisterFailedAttempt(record, settings, error, retryable);

    public static bool Fail(LexwareRefundSync refund, LexwareOfficeSettings settings, string error, bool retryable) =>
        RegisterFailedAttempt(refund, settings, error, retryable);
}

public class ExportRuleTests
{
    /// <summary>
    /// Builds a processing, paid order created now. With the OrderPlaced trigger and a scheduled
    /// source it has no blocker.
    /// </summary>
    private static Order NewOrder(string paymentMethod = "Payments.Other", int total = 10) => new()
    {
        Id = 1, StoreId = 1, CustomOrderNumber = "1", PaymentMethodSystemName = paymentMethod, OrderTotal = total,
        OrderStatus = OrderStatus.Processing, PaymentStatus = PaymentStatus.Paid, CreatedOnUtc = DateTime.UtcNow
    };

    [Theory]
    [InlineData("payments.excluded", 10, UploadSource.Scheduled, true)]
    [InlineData("Payments.Excluded", 10, UploadSource.Event, true)]
    [InlineData("Payments.Excluded", 10, UploadSource.Manual, false)]
    [InlineData("Payments.Excluded", 10, UploadSource.Bulk, false)]
    [InlineData("Payments.Exclude", 10, UploadSource.Scheduled, false)]
    [InlineData("Payments.Other", 0, UploadSource.Scheduled, true)]
    [InlineData("Payments.Other", 0, UploadSource.Manual, false)]
    public void Excluded_payment_methods_and_zero_totals_block_all_but_manual_and_bulk_exports(string paymentMethod, int total,
        UploadSource source, bool blocked)
    {
        // The exclusion list has a space after the comma and at the end. The rows below show that
        // names are trimmed and matched without regard to case, and that only a whole name
        // matches: "Payments.Exclude" does not block. Manual and bulk exports ignore both the
        // excluded methods and SkipZeroTotalOrders.
        var settings = new LexwareOfficeSettings { ExcludedPaymentMethods = "Payments.Cash, Payments.Excluded ", SkipZeroTotalOrders = true };

        Assert.Equal(blocked, ExportRules.Blocker(NewOrder(paymentMethod, total), settings, source) is not null);
    }

    [Fact]
    public void Missing_deleted_cancelled_refunded_and_voided_orders_are_blocked_for_every_source()
    {
        var settings = new LexwareOfficeSettings { ExportTrigger = ExportTrigger.OrderPlaced };
        var orders = new[] { null, NewOrder(), NewOrder(), NewOrder(), NewOrder() };
        orders[1].Deleted = true;
        orders[2].OrderStatus = OrderStatus.Cancelled;
        orders[3].PaymentStatus = PaymentStatus.Refunded;
        orders[4].PaymentStatus = PaymentStatus.Voided;

        // Null, deleted, cancelled, refunded and voided orders are blocked for every UploadSource,
        // manual and bulk included. The last check shows the trigger alone does not block a plain
        // order.
        foreach (var source in Enum.GetValues<UploadSource>())
            Assert.All(orders, order => Assert.NotNull(ExportRules.Blocker(order, settings, source)));
        Assert.Null(ExportRules.Blocker(NewOrder(), settings, UploadSource.Scheduled));
    }

    [Theory]
    [InlineData(ExportTrigger.OrderPlaced)]
    [InlineData(ExportTrigger.OrderPaid)]
    [InlineData(ExportTrigger.OrderShipped)]
    [InlineData(ExportTrigger.OrderCompleted)]
    public void The_scan_filter_of_a_trigger_takes_exactly_the_orders_the_trigger_lets_through(ExportTrigger trigger)
    {
        var settings = new LexwareOfficeSettings { ExportTrigger = trigger };
        var (os, ps, ss) = ExportRules.Filters(settings);

        // Every combination of the three status enums is tried. An order passes the scan filter
        // exactly when the scheduled-source blocker returns null, so the database scan and the
        // in-memory rule can never disagree.
        foreach (var orderStatus in Enum.GetValues<OrderStatus>())
        foreach (var paymentStatus in Enum.GetValues<PaymentStatus>())
        foreach (var shippingStatus in Enum.GetValues<ShippingStatus>())
        {
            var order = NewOrder();
            (order.OrderStatus, order.PaymentStatus, order.ShippingStatus) = (orderStatus, paymentStatus, shippingStatus);
            var scanned = os.Contains((int)orderStatus) && ps.Contains((int)paymentStatus) && (ss is null || ss.Contains((int)shippingStatus));

            Assert.True(scanned == ExportRules.Blocker(order, settings, UploadSource.Scheduled) is null,
                $"{trigger}: {orderStatus}/{paymentStatus}/{shippingStatus} scanned={scanned}");
        }
    }

    [Fact]
    public async Task With_the_installed_maximum_a_failing_row_waits_each_retry_delay_once_then_is_given_up()
    {
        await using var shop = await TestShop.CreateAsync();
        var settings = await shop.Get<ISettingService>().LoadSettingAsync<LexwareOfficeSettings>();
        var record = new LexwareOrderSync();
        var delays = new List<TimeSpan>();

        // The 100-attempt cap only stops a runaway loop. Each pass records one retryable failure
        // until Fail reports that the row is given up.
        while (record.Attempts < 100)
        {
            var before = DateTime.UtcNow;
            if (ExportRules.Fail(record, settings, "error", true))
                break;
            // The time between before and the call is tiny, so rounding to whole minutes leaves
            // exactly the scheduled delay.
            delays.Add(TimeSpan.FromMinutes(Math.Round((record.NextAttemptOnUtc.Value - before).TotalMinutes)));
        }

        // The waits must match RetryDelays one for one, in order. At the point the row is given
        // up, Attempts equals MaxUploadAttempts and NextAttemptOnUtc is cleared.
        Assert.Equal(LexwareOfficeDefaults.RetryDelays, delays);
        Assert.Equal((settings.MaxUploadAttempts, null), (record.Attempts, record.NextAttemptOnUtc));
    }

    [Theory]
    [InlineData(10, 0, false, true, 0)]
    [InlineData(0, 0, true, true, 0)]
    [InlineData(5, 4, true, true, 0)]
    [InlineData(5, 3, true, false, 60)]
    [InlineData(100, 20, true, false, 24 * 60)]
    public void A_failed_attempt_is_given_up_when_not_retryable_or_at_the_maximum_else_waits_its_delay(int maxAttempts,
        int attemptsBefore, bool retryable, bool givenUp, int delayMinutes)
    {
        // Worked cases. A non-retryable error is given up at once. A maximum of 0 still counts the
        // one attempt and gives up. At a maximum of 5, a fifth attempt gives up, while a fourth
        // waits 60 minutes. The 21st attempt under a maximum of 100 waits 1440 minutes.
        var settings = new LexwareOfficeSettings { MaxUploadAttempts = maxAttempts };
        var record = new LexwareOrderSync { Attempts = attemptsBefore };
        var refund = new LexwareRefundSync { Attempts = attemptsBefore };
        // A 5000-character error is stored cut to 4000 characters. Attempts goes up by one even
        // when the row is given up.
        var error = new string('e', 5000);
        var before = DateTime.UtcNow;

        Assert.Equal(givenUp, ExportRules.Fail(record, settings, error, retryable));
        // Order rows and refund rows must follow the same retry rules.
        Assert.Equal(givenUp, ExportRules.Fail(refund, settings, error, retryable));
        foreach (var (attempts, lastError, next) in new[]
            { (record.Attempts, record.LastError, record.NextAttemptOnUtc), (refund.Attempts, refund.LastError, refund.NextAttemptOnUtc) })
        {
            Assert.Equal((attemptsBefore + 1, 4000), (attempts, lastError.Length));
            Assert.Equal(givenUp ? null : delayMinutes, next is null ? null : (int?)Math.Round((next.Value - before).TotalMinutes));
        }
    }

    /// <summary>
    /// Enables the plugin in the all-stores scope with an export start of yesterday and one
    /// excluded payment method.
    /// </summary>
    private static async Task<LexwareOfficeSettings> EnableAsync(TestShop shop)
    {
        var settingService = shop.Get<ISettingService>();
        var settings = await settingService.LoadSettingAsync<LexwareOfficeSettings>();
        (settings.Enabled, settings.ApiKey, settings.OrganizationId) = (true, "key", "org");
        (settings.ExportFromDateUtc, settings.ExcludedPaymentMethods) = (DateTime.UtcNow.AddDays(-1), "Payments.Excluded");
        await settingService.SaveSettingAsync(settings);
        return settings;
    }

    [Fact]
    public async Task Order_events_queue_only_on_the_configured_trigger_from_the_export_date_and_release_skipped_rows()
    {
        await using var shop = await TestShop.CreateAsync();
        await EnableAsync(shop);
        await shop.Get<IRepository<LexwareOrderSync>>().InsertAsync(new LexwareOrderSync
        {
            OrderId = 5, StoreId = 1, Status = LexwareSyncStatus.Skipped, Attempts = 3, NextAttemptOnUtc = DateTime.UtcNow.AddDays(1)
        });
        Order Placed(int id, int daysAgo = 0, string paymentMethod = "Payments.Other")
        {
            var order = NewOrder(paymentMethod);
            (order.Id, order.CreatedOnUtc) = (id, DateTime.UtcNow.AddDays(-daysAgo));
            return order;
        }

        var service = shop.Get<ILexwareOfficeService>();
        // Order 1 is paid today and gets queued. Order 2 was created before the export date, and
        // order 4 uses the excluded method. Order 3 only raises the placed event while the default
        // trigger is OrderPaid. Orders 2, 3 and 4 get no row. The orders are never stored; the
        // events work on the objects they are given.
        await service.HandleOrderPaidAsync(Placed(1));
        await service.HandleOrderPaidAsync(Placed(2, daysAgo: 2));
        await service.HandleOrderPlacedAsync(Placed(3));
        await service.HandleOrderPaidAsync(Placed(4, paymentMethod: "Payments.Excluded"));
        await service.HandleOrderPaidAsync(Placed(5));

        // Order 5's skipped row had 3 attempts and a future retry. After the paid event it is back
        // to Pending from an event source, with no attempts and no pending retry.
        var rows = (await shop.Get<ILexwareOrderSyncService>().SearchAsync()).OrderBy(row => row.OrderId).ToList();
        Assert.Equal([1, 5], rows.Select(row => row.OrderId));
        Assert.All(rows, row => Assert.Equal((LexwareSyncStatus.Pending, UploadSource.Event, 0, null),
            (row.Status, row.LastSource, row.Attempts, row.NextAttemptOnUtc)));
    }

    [Fact]
    public async Task Queueing_a_given_up_order_again_restores_its_retry_budget()
    {
        await using var shop = await TestShop.CreateAsync();
        var settings = await EnableAsync(shop);
        var order = NewOrder();
        await shop.Get<IRepository<Order>>().InsertAsync(order);
        //the row as FailUploadAsync leaves it when it gives up
        var row = new LexwareOrderSync { OrderId = order.Id, StoreId = 1, Status = LexwareSyncStatus.Failed, Attempts = settings.MaxUploadAttempts };
        await shop.Get<IRepository<LexwareOrderSync>>().InsertAsync(row);

        var (queued, _) = await shop.Get<ILexwareOfficeService>().QueueOrdersAsync([order.Id], UploadSource.Manual);

        row = await shop.Get<ILexwareOrderSyncService>().GetByOrderIdAsync(order.Id);
        // Manual queueing resets a failed row to Pending with zero attempts. The next retryable
        // failure therefore schedules a retry instead of giving the row up.
        Assert.Equal((1, LexwareSyncStatus.Pending, 0), (queued, row.Status, row.Attempts));
        Assert.False(ExportRules.Fail(row, settings, "error", true));
    }
}

/*
 * Tests the admin order controller's actions against a TestShop. Each test seeds settings and
 * orders, builds the controller with a hand-made request context, calls one action and then checks
 * three things: where the action redirects, the single notification it raised, and the sync rows
 * or log view it produced. ShopAsync has to come first, because it saves the enabled plugin
 * settings the actions read. Notified then reads exactly one message per check.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Controllers;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Models;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Messages;
using Xunit;

namespace MelveVo.Plugin.Misc.LexwareOffice.Tests.Orders;

public class OrderActionTests
{
    /// <summary>
    /// Temp data provider that always loads an empty dictionary and throws saved values away. This
    /// lets the controller's TempData work with no session or cookie storage behind it.
    /// </summary>
    private sealed class NoTempData : ITempDataProvider
    {
        public IDictionary<string, object> LoadTempData(HttpContext context) => new Dictionary<string, object>();
        public void SaveTempData(HttpContext context, IDictionary<string, object> values) { }
    }

    /// <summary>
    /// Saves the plugin as enabled, with an API key and organization id, in the store-1 settings
    /// scope. OrderAsync creates its orders in store 1 too.
    /// </summary>
    private static async Task<TestShop> ShopAsync()
    {
        var shop = await TestShop.CreateAsync();
        var settingService = shop.Get<ISettingService>();
        var settings = await settingService.LoadSettingAsync<LexwareOfficeSettings>(1);
        (settings.Enabled, settings.ApiKey, settings.OrganizationId) = (true, "key", "org");
        await settingService.SaveSettingAsync(settings, 1);
        return shop;
    }

    /// <summary>
    /// Inserts a store-1 order that is paid and delivered with a total of 10, so only its status
    /// and creation time differ between tests. It returns the id the repository assigned on insert.
    /// </summary>
    private static async Task<int> OrderAsync(TestShop shop, DateTime createdOnUtc, OrderStatus status = OrderStatus.Complete)
    {
        var order = new Order
        {
            OrderGuid = Guid.NewGuid(), StoreId = 1, OrderTotal = 10, CreatedOnUtc = createdOnUtc, OrderStatusId = (int)status,
            PaymentStatusId = (int)PaymentStatus.Paid, ShippingStatusId = (int)ShippingStatus.Delivered
        };
        await shop.Get<IRepository<Order>>().InsertAsync(order);
        return order.Id;
    }

    /// <summary>
    /// Creates the controller through DI and fills in what MVC sets per request: an HttpContext
    /// that resolves services from the shop, the given query string, empty route data, TempData and
    /// a UrlHelper. The query string lets an action read values from the request that the bound
    /// model does not carry.
    /// </summary>
    private static LexwareOfficeOrderController Controller(TestShop shop, string query = "")
    {
        var controller = ActivatorUtilities.CreateInstance<LexwareOfficeOrderController>(shop.Services);
        controller.ControllerContext = new ControllerContext
        {
            HttpContext = new DefaultHttpContext { RequestServices = shop.Services, Request = { QueryString = new QueryString(query) } },
            RouteData = new Microsoft.AspNetCore.Routing.RouteData()
        };
        controller.TempData = new TempDataDictionary(controller.HttpContext, new NoTempData());
        controller.Url = new Microsoft.AspNetCore.Mvc.Routing.UrlHelper(controller.ControllerContext);
        return controller;
    }

    /// <summary>
    /// Single() fails unless exactly one notification is waiting. The button test checks three
    /// actions in a row, so each call has to take its message away.
    /// </summary>
    private static string Notified(TestShop shop) => ((NotificationService)shop.Get<INotificationService>()).TakeNotifications().Single().Message;

    /// <summary>
    /// Turns a redirect into "Controller/Action/id". The id part stays empty when there is no "id"
    /// route value, as in "Order/List/".
    /// </summary>
    private static string Page(IActionResult result)
    {
        var redirect = (RedirectToActionResult)result;
        return $"{redirect.ControllerName}/{redirect.ActionName}/{redirect.RouteValues?["id"]}";
    }

    [Fact]
    public async Task QueueSelected_queues_exportable_orders_and_shows_the_counts()
    {
        await using var shop = await ShopAsync();
        var open = await OrderAsync(shop, DateTime.UtcNow);
        var cancelled = await OrderAsync(shop, DateTime.UtcNow, OrderStatus.Cancelled);

        // Order 999 does not exist and the cancelled order is not exportable, so both count as
        // skipped: 1 queued, 2 skipped. The cancelled order gets no sync row.
        var result = await Controller(shop).QueueSelected([open, cancelled, 999]);

        Assert.Equal("Order/List/", Page(result));
        Assert.Equal("Orders queued: 1, skipped: 2.", Notified(shop));
        Assert.Equal(LexwareSyncStatus.Pending, (await shop.Get<ILexwareOrderSyncService>().GetByOrderIdAsync(open)).Status);
        Assert.Null(await shop.Get<ILexwareOrderSyncService>().GetByOrderIdAsync(cancelled));
    }

    [Fact]
    public async Task QueueMissing_queues_the_orders_of_the_date_range_including_the_whole_last_day()
    {
        await using var shop = await ShopAsync();
        await OrderAsync(shop, new DateTime(2024, 5, 1, 23, 0, 0));
        var inRange = await OrderAsync(shop, new DateTime(2024, 5, 3, 23, 0, 0));
        await OrderAsync(shop, new DateTime(2024, 5, 4, 0, 30, 0));

        // The range is 2 May to 3 May. The order at 3 May 23:00 is queued even though the end date
        // is midnight, so the end covers the whole last day. The orders at 1 May 23:00 and 4 May
        // 00:30 fall outside the range and are not counted as skipped.
        await Controller(shop).QueueMissing(null, new DateTime(2024, 5, 2), new DateTime(2024, 5, 3));

        Assert.Equal("Orders queued: 1, skipped: 0.", Notified(shop));
        Assert.NotNull(await shop.Get<ILexwareOrderSyncService>().GetByOrderIdAsync(inRange));
    }

    [Fact]
    public async Task ExportOrder_stops_at_the_licence_check_with_the_licence_message()
    {
        await using var shop = await ShopAsync();
        var orderId = await OrderAsync(shop, DateTime.UtcNow);

        // In the test shop the licence check does not pass, so the action shows the plugin's own
        // licence message, returns to the order's edit page and creates no sync row.
        var result = await Controller(shop).ExportOrder(orderId);

        Assert.Equal($"Order/Edit/{orderId}", Page(result));
        Assert.Equal(await shop.Get<LexwareOfficePlugin>().GetMessageAboutLicenceAsync(), Notified(shop));
        Assert.Null(await shop.Get<ILexwareOrderSyncService>().GetByOrderIdAsync(orderId));
    }

    [Fact]
    public async Task Buttons_show_the_service_error_localised_and_return_to_the_order()
    {
        await using var shop = await ShopAsync();
        var orderId = await OrderAsync(shop, DateTime.UtcNow);
        var controller = Controller(shop);

        // The order has no sync row, so each order button reports its error and returns to that
        // order's edit page. SendRefund gets a refund id that matches nothing, so it falls back to
        // the order list.
        Assert.Equal($"Order/Edit/{orderId}", Page(await controller.DownloadInvoicePdf(orderId)));
        Assert.Equal("The PDF is not available.", Notified(shop));
        Assert.Equal($"Order/Edit/{orderId}", Page(await controller.SendDocument(orderId)));
        Assert.Equal("This order has no Lexware Office invoice.", Notified(shop));
        Assert.Equal("Order/List/", Page(await controller.SendRefund(999)));
        Assert.Equal("The refund was not found.", Notified(shop));
    }

    /// <summary>
    /// With no LogTypeId in the query, both log rows of order 7 come back and the first
    /// AvailableLogTypes entry is marked selected. With LogTypeId=0, read from the query string,
    /// only one row is left. The row of order 8 never appears.
    /// </summary>
    [Theory]
    [InlineData("", 2)]
    [InlineData("?LogTypeId=0", 1)]
    public async Task Log_filters_by_order_and_an_empty_type_means_any(string query, int rows)
    {
        await using var shop = await ShopAsync();
        await shop.Get<IRepository<LexwareLog>>().InsertAsync([
            new LexwareLog { OrderId = 7, LogType = LexwareLogType.OrderUpload, Message = "a", CreatedOnUtc = DateTime.UtcNow },
            new LexwareLog { OrderId = 7, LogType = LexwareLogType.Connection, Message = "b", CreatedOnUtc = DateTime.UtcNow },
            new LexwareLog { OrderId = 8, LogType = LexwareLogType.OrderUpload, Message = "c", CreatedOnUtc = DateTime.UtcNow }]);

        var view = (ViewResult)await Controller(shop, query).Log(new LexwareLogSearchModel { OrderId = 7 });

        // The list comes through ViewData["Logs"], not the model; RecordsTotal must equal the
        // number of rows returned.
        var logs = (LexwareLogListModel)view.ViewData["Logs"];
        Assert.Equal((rows, rows), (logs.Data.Count(), logs.RecordsTotal));
        Assert.All(logs.Data, row => Assert.Equal(7, row.OrderId));
        Assert.Equal(query == "", ((LexwareLogSearchModel)view.Model).AvailableLogTypes[0].Selected);
    }
}

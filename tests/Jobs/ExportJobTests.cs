/*
 * Runs the plug-in's connection test, order export and failure handling end to end against an API
 * server started in-process, then checks both the shop's records and the server's own state.
 * ConnectAsync starts the server and a test shop, connects them and adjusts the settings.
 * PlaceOrderAsync builds a paid order whose totals agree with its lines, and ExportAsync runs a
 * fresh ExportService on that order. Most tests then compare the returned sync record with what
 * StateAsync reports from the server. LEXWARE_API_URL is process-wide state: each server sets it,
 * and disposing the server clears it.
 */
using System.Globalization;
using System.Net.Http.Json;
using StandInOptions = LexwareApi.StandInOptions;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Orders;
using Xunit;
using Outcome = MelveVo.Plugin.Misc.LexwareOffice.Domain.LexwareUploadResult.UploadOutcome;

namespace MelveVo.Plugin.Misc.LexwareOffice.Tests.Jobs;

/// <summary>
/// Jobs 1, 2, 3 and 7 of the plug-in against the Lexware API stand-in over HTTP
/// </summary>
public class ExportJobTests
{
    #region Utilities

    /// <summary>
    /// Returns the server and shop without disposing them, so callers take both into await using.
    /// The connection test must report no error (null) before any setting changes. The settings are
    /// loaded only after that test, so the save at the end keeps the profile values it stored,
    /// together with Enabled and the caller's changes. Because change runs after Enabled is set, a
    /// caller could still turn it off.
    /// </summary>
    internal static async Task<(LexwareServer Server, TestShop Shop)> ConnectAsync(Action<LexwareOfficeSettings> change)
    {
        var server = await LexwareServer.StartAsync();
        var shop = await TestShop.CreateAsync();
        Assert.Null(await server.ConnectAsync(shop));
        var settingService = shop.Get<ISettingService>();
        var settings = await settingService.LoadSettingAsync<LexwareOfficeSettings>();
        settings.Enabled = true;
        change(settings);
        await settingService.SaveSettingAsync(settings);
        return (server, shop);
    }

    /// <summary>
    /// Reads the whole table and filters in memory. With no predicate it takes the first row; when
    /// nothing matches, First throws InvalidOperationException and the test fails during setup.
    /// </summary>
    private static async Task<T> FirstAsync<T>(TestShop shop, Func<T, bool> predicate = null) where T : Nop.Core.BaseEntity =>
        (await shop.Get<IRepository<T>>().GetAllAsync()).First(predicate ?? (_ => true));

    /// <summary>
    /// Place a paid order with net lines (SKU, unit price, quantity) at one tax rate through the shop's order processing
    /// </summary>
    internal static async Task<Order> PlaceOrderAsync(TestShop shop, string countryCode, decimal rate, decimal shipping, decimal discount,
        params (string Sku, decimal Price, int Quantity)[] lines)
    {
        // Gross amount at the order's single rate, rounded to cents with the default to-even
        // midpoint rule. For example, 10.00 at 19 gives 11.90 and 4.00 gives 4.76.
        decimal Gross(decimal net) => Math.Round(net * (100 + rate) / 100, 2);
        var country = await FirstAsync<Country>(shop, c => c.TwoLetterIsoCode == countryCode);
        var address = new Address { FirstName = "Erika", LastName = "Muster", Email = "erika@example.com", CountryId = country.Id,
            Address1 = "Domplatz 1", ZipPostalCode = "50667", City = "Köln", CreatedOnUtc = DateTime.UtcNow };
        // Address and customer are inserted before the order so their generated ids exist when the
        // order refers to them.
        await shop.Get<IRepository<Address>>().InsertAsync(address);
        var customer = new Customer { Email = address.Email, FirstName = address.FirstName, LastName = address.LastName };
        await shop.Get<IRepository<Customer>>().InsertAsync(customer);
        var items = new List<OrderItem>();
        // Each line gets a new product, so a SKU repeated in one call becomes two products. Item
        // prices are net, and each line's gross is rounded from its own net total rather than
        // summed from unit gross prices.
        foreach (var (sku, price, quantity) in lines)
        {
            var product = new Product { Name = "Artikel " + sku, Sku = sku, IsShipEnabled = true, Price = price };
            await shop.Get<IRepository<Product>>().InsertAsync(product);
            items.Add(new OrderItem { ProductId = product.Id, Quantity = quantity, UnitPriceExclTax = price, UnitPriceInclTax = Gross(price),
                PriceExclTax = price * quantity, PriceInclTax = Gross(price * quantity) });
        }

        var net = items.Sum(item => item.PriceExclTax) - discount + shipping;
        var tax = Math.Round(net * rate / 100, 2);
        // TaxRates is formatted in the invariant culture so the amount keeps a decimal point under
        // any current culture, for example "19:5.13;".
        return await shop.Get<IOrderProcessingService>().PlaceOrderAsync(new Order
        {
            StoreId = (await FirstAsync<Store>(shop)).Id, CustomerId = customer.Id, BillingAddressId = address.Id, ShippingAddressId = address.Id,
            CustomerLanguageId = (await FirstAsync<Language>(shop)).Id, PaymentStatus = PaymentStatus.Paid, ShippingMethod = "DHL",
            CustomerTaxDisplayType = TaxDisplayType.ExcludingTax, PaymentMethodSystemName = "Payments.CheckMoneyOrder",
            OrderSubtotalExclTax = items.Sum(item => item.PriceExclTax), OrderSubtotalInclTax = items.Sum(item => item.PriceInclTax),
            OrderSubTotalDiscountExclTax = discount, OrderSubTotalDiscountInclTax = Gross(discount),
            OrderShippingExclTax = shipping, OrderShippingInclTax = Gross(shipping),
            TaxRates = string.Create(CultureInfo.InvariantCulture, $"{rate}:{tax};"), OrderTax = tax, OrderTotal = net + tax
        }, items);
    }

    /// <summary>
    /// Creates a new service on each call, with every constructor argument resolved from the shop's
    /// container.
    /// </summary>
    private static Task<(LexwareOrderSync Record, LexwareUploadResult Result)> ExportAsync(TestShop shop, Order order) =>
        ActivatorUtilities.CreateInstance<ExportService>(shop.Services).ExportAsync(order);

    /// <summary>
    /// The order note and the log entry of the export
    /// </summary>
    private static async Task AssertWrittenAsync(TestShop shop, Order order, string note, LexwareLogLevel level)
    {
        // Any order note containing the given text satisfies the first check; the second needs an
        // upload log entry for the same order at the given level.
        Assert.Contains(await shop.Get<IOrderService>().GetOrderNotesByOrderIdAsync(order.Id), item => item.Note.Contains(note));
        Assert.Contains(await shop.Get<IRepository<LexwareLog>>().GetAllAsync(),
            log => log.OrderId == order.Id && log.LogType == LexwareLogType.OrderUpload && log.LogLevel == level);
    }

    #endregion

    [Fact]
    public async Task Connection_test_lists_reload_and_disconnect()
    {
        await using var server = await LexwareServer.StartAsync();
        await using var shop = await TestShop.CreateAsync();
        var service = shop.Get<ILexwareOfficeService>();
        Assert.Null(await server.ConnectAsync(shop));
        var settings = await shop.Get<ISettingService>().LoadSettingAsync<LexwareOfficeSettings>();
        Assert.Equal((StandInOptions.DefaultOrganizationId, "Musterhandel GmbH (stand-in)", "net", "paymentconditions,finalizeinvoices,activePlan"),
            (settings.OrganizationId, settings.CompanyName, settings.ProfileTaxType, settings.BusinessFeatures));

        Assert.Equal(2, (await service.GetPrintLayoutsAsync(settings, 0)).Layouts.Count);
        // Posting categories are read after the cache is cleared, and the test expects all five
        // with no error.
        await service.ClearCacheAsync();
        var (categories, error) = await service.GetPostingCategoriesAsync(settings, 0);
        Assert.Equal((5, null), (categories.Count, error));

        Assert.Equal((true, null), await service.DisconnectAsync(0));
        settings = await shop.Get<ISettingService>().LoadSettingAsync<LexwareOfficeSettings>();
        // The concatenation equals the empty string only when both values are null or empty.
        Assert.Equal(string.Empty, settings.ApiKey + settings.OrganizationId);
        // Once the key is gone, the layout list is expected to be empty rather than to fail.
        Assert.Empty((await service.GetPrintLayoutsAsync(settings, 0)).Layouts);
    }

    /// <summary>
    /// In both cases the export must upload. Only the finalized case gets status open and number
    /// RE0001; a draft has no number.
    /// </summary>
    [Theory]
    [InlineData(true)]  //finalized; contact found by e-mail and tagged: reused, one article matched and one created
    [InlineData(false)] //draft; the untagged contact found by e-mail is not reused: contact and articles created
    public async Task Invoice_export_per_customer_with_articles_shipping_and_discount(bool existing)
    {
        var (server, shop) = await ConnectAsync(s =>
        {
            s.FinalizeInvoices = existing;
            s.ContactMode = ContactMode.PerCustomer;
            s.ItemSyncMode = ItemSyncMode.MatchAndCreate;
        });
        // Disposal runs in reverse order of declaration, so the shop is disposed before the
        // server.
        await using var _ = server;
        await using var __ = shop;
        (await server.Api.PostAsJsonAsync("contacts", new { roles = new { customer = new { tags = existing ? new[] { "shop" } : [] } },
            person = new { lastName = "Muster" }, emailAddresses = new { @private = new[] { "erika@example.com" } } })).EnsureSuccessStatusCode();
        // The contact posted just above always carries the order's e-mail, but it has the shop tag
        // only when existing is true. Only in that case is an article SKU-A created at 10.00 net
        // and 19 %, ready to be matched.
        if (existing)
        {
            (await server.Api.PostAsJsonAsync("articles", new { title = "A", type = "PHYSICAL", articleNumber = "SKU-A",
                price = new { netPrice = 10m, taxRate = 19m } })).EnsureSuccessStatusCode();
        }

        // Goods of 2 x 10.00 + 1 x 5.00 = 25.00, minus a 2.00 discount, plus 4.00 shipping give
        // 27.00 net. Tax at 19 % adds 5.13, giving the 32.13 gross asserted on both the record and
        // the invoice.
        var order = await PlaceOrderAsync(shop, "DE", 19, 4, 2, ("SKU-A", 10, 2), ("SKU-B", 5, 1));
        var (record, result) = await ExportAsync(shop, order);

        var state = await server.StateAsync();
        var invoice = state["invoices"][0]["salesVoucher"];
        Assert.Equal((Outcome.Uploaded, LexwareSyncStatus.Uploaded), (result.Outcome, record.Status));
        Assert.Equal((existing ? "open" : "draft", existing ? "RE0001" : null, 32.13m, "net"),
            (record.InvoiceStatus, record.InvoiceNumber, record.InvoiceTotal, record.TaxType));
        Assert.Equal(32.13m, (decimal)invoice["totalPrice"]["totalGrossAmount"]);
        // When the tagged contact is reused, no new one is created and the invoice points at
        // contacts[0]. Otherwise the newly created contact is the second entry.
        Assert.Equal(existing ? 1 : 2, state["contacts"].AsArray().Count);
        Assert.Equal((string)state["contacts"][existing ? 0 : 1]["id"], (string)invoice["address"]["contactId"]);
        // There are two articles either way: the pre-created SKU-A plus a created SKU-B, or two
        // created ones.
        Assert.Equal(2, state["articles"].AsArray().Count);
        var lines = invoice["lineItems"].AsArray();
        // The goods lines come first, followed by custom lines for the discount (-2 net) and the
        // shipping (4 net), in that order.
        Assert.Equal(new[] { "material", "material", "custom", "custom" }, lines.Select(line => (string)line["type"]));
        Assert.Equal(new[] { -2m, 4m }, lines.Skip(2).Select(line => (decimal)line["unitPrice"]["netAmount"]));
        await AssertWrittenAsync(shop, order, "Lexware invoice", LexwareLogLevel.Information);
    }

    [Fact]
    public async Task Invoice_export_to_collective_contact_applies_tax_mapping()
    {
        // Item sync is off and the contact mode is left as loaded. The test expects no contact to
        // be created and the invoice address to carry a country but no contact id.
        var (server, shop) = await ConnectAsync(s => s.ItemSyncMode = ItemSyncMode.Disabled);
        await using var _ = server;
        await using var __ = shop;
        var switzerland = await FirstAsync<Country>(shop, c => c.TwoLetterIsoCode == "CH");
        // The export is expected to copy this mapping's tax type and note into the invoice's tax
        // conditions and its type into the record.
        await shop.Get<ILexwareTaxMappingService>().InsertAsync(new LexwareTaxMapping
        {
            CountryId = switzerland.Id, TaxType = "vatfree", TaxTypeNote = "Steuerfreie Ausfuhr"
        });

        // Zero rate with no shipping or discount gives net 10.00, tax 0 and total 10.00.
        var order = await PlaceOrderAsync(shop, "CH", 0, 0, 0, ("SKU-C", 10, 1));
        var (record, _) = await ExportAsync(shop, order);

        var state = await server.StateAsync();
        var invoice = state["invoices"][0]["salesVoucher"];
        Assert.Equal((LexwareSyncStatus.Uploaded, "RE0001", 10m, "vatfree"), (record.Status, record.InvoiceNumber, record.InvoiceTotal, record.TaxType));
        Assert.Equal(("vatfree", "Steuerfreie Ausfuhr"), ((string)invoice["taxConditions"]["taxType"], (string)invoice["taxConditions"]["taxTypeNote"]));
        Assert.Equal(("CH", null), ((string)invoice["address"]["countryCode"], (string)invoice["address"]["contactId"]));
        Assert.Empty(state["contacts"].AsArray());
    }

    [Fact]
    public async Task Voucher_export_attaches_the_order_pdf()
    {
        var (server, shop) = await ConnectAsync(s =>
        {
            // The voucher number is expected to be the prefix plus the order's custom number, and
            // the attached PDF is named after that number.
            s.DocumentType = DocumentType.SalesVoucher;
            s.AttachPdfToVoucher = true;
            s.VoucherNumberPrefix = "WEB-";
        });
        await using var _ = server;
        await using var __ = shop;
        // 10.00 net at 19 % gives tax 1.90 and gross 11.90, matching the voucher's totals.
        var order = await PlaceOrderAsync(shop, "DE", 19, 0, 0, ("SKU-D", 10, 1));
        var (record, _) = await ExportAsync(shop, order);

        var voucher = (await server.StateAsync())["vouchers"][0];
        var number = "WEB-" + order.CustomOrderNumber;
        Assert.Equal((LexwareSyncStatus.Uploaded, DocumentType.SalesVoucher, number, 11.90m), (record.Status, record.DocumentType, record.InvoiceNumber, record.InvoiceTotal));
        Assert.Equal((number, true, 11.90m, 1.90m), ((string)voucher["bookkeepingVoucher"]["voucherNumber"],
            (bool)voucher["bookkeepingVoucher"]["useCollectiveContact"], (decimal)voucher["bookkeepingVoucher"]["totalGrossAmount"],
            (decimal)voucher["bookkeepingVoucher"]["totalTaxAmount"]));
        Assert.Equal(number + ".pdf", (string)voucher["uploadedFiles"][0]["fileName"]);
        await AssertWrittenAsync(shop, order, "Lexware sales voucher", LexwareLogLevel.Information);
    }

    [Fact]
    public async Task Order_discount_over_goods_at_two_rates_is_reversed_to_net_by_rate()
    {
        var (server, shop) = await ConnectAsync(s => s.ItemSyncMode = ItemSyncMode.Disabled);
        await using var _ = server;
        await using var __ = shop;
        // The order is placed at 19 % with 100.00 and a free item, for a total of 119.00. An order
        // discount of 11.90 gross is then written over it, with tax and total lowered to match:
        // 19.00 - 1.90 = 17.10 and 119.00 - 11.90 = 107.10.
        var order = await PlaceOrderAsync(shop, "DE", 19, 0, 0, ("SKU-G", 100, 1), ("SKU-F", 0, 1));
        (order.OrderDiscount, order.OrderTax, order.OrderTotal) = (11.90m, 17.10m, 107.10m);
        await shop.Get<IOrderService>().UpdateOrderAsync(order);

        await ExportAsync(shop, order);

        var invoice = (await server.StateAsync())["invoices"][0]["salesVoucher"];
        // The discount line is expected in net terms: 11.90 / 1.19 = 10.00, sent as -10. The
        // invoice's gross total still equals the order total.
        Assert.Equal(-10m, (decimal)invoice["lineItems"].AsArray().Last()["unitPrice"]["netAmount"]);
        Assert.Equal(107.10m, (decimal)invoice["totalPrice"]["totalGrossAmount"]);
    }

    [Fact]
    public async Task Export_after_an_uncertain_attempt_links_the_invoice_that_was_created()
    {
        // A finished export is set back to the state of an attempt whose outcome was unknown:
        // pending, with no invoice id and an uncertain-since time.
        await using var job = await Exported.CreateAsync(s => s.ItemSyncMode = ItemSyncMode.Disabled);
        var record = await job.RecordAsync();
        var invoiceId = record.InvoiceId;
        (record.Status, record.InvoiceId, record.UncertainSinceUtc) = (LexwareSyncStatus.Pending, null, DateTime.UtcNow);
        await job.Get<ILexwareOrderSyncService>().UpdateAsync(record);

        // The second export must find the invoice created by the first and link it again. It
        // reports AlreadyUploaded with the same id and creates no second invoice.
        var (again, result) = await job.Service.ExportAsync(job.Order);

        Assert.Equal((Outcome.AlreadyUploaded, invoiceId), (result.Outcome, again.InvoiceId));
        Assert.Single((await job.Server.StateAsync())["invoices"].AsArray());
    }

    /// <summary>
    /// Answers every request with status 500 and counts the requests, so the test can see how often
    /// the client sent one.
    /// </summary>
    private sealed class ServerErrorHandler : HttpMessageHandler
    {
        public int Requests { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests++;
            return Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError));
        }
    }

    /// <summary>
    /// A server error may come after the file was stored: the upload is not sent again, and its result is uncertain
    /// </summary>
    [Fact]
    public async Task Voucher_file_upload_is_not_repeated_after_a_server_error()
    {
        await using var shop = await TestShop.CreateAsync();
        var handler = new ServerErrorHandler();
        // The client gets this HttpClient directly; its other constructor arguments come from the
        // shop's container.
        var client = ActivatorUtilities.CreateInstance<LexwareHttpClient>(shop.Services, new HttpClient(handler));

        var response = await client.UploadVoucherFileAsync(new LexwareConnection { ApiKey = "key" }, "voucher-id", [1, 2], "1.pdf");

        // Exactly one request was sent, so the client did not retry. The result is reported as not
        // successful and uncertain.
        Assert.Equal((1, false, true), (handler.Requests, response.IsSuccess, response.IsUncertain));
    }

    [Theory]
    [InlineData("key")]        //401: a failed attempt, retried later
    [InlineData("validation")] //400 on an order without lines: a failed attempt, retried later
    [InlineData("offline")]    //no answer: postponed without counting an attempt
    public async Task Export_errors_end_in_the_failure_handling(string fault)
    {
        var (server, shop) = await ConnectAsync(s =>
        {
            s.ItemSyncMode = ItemSyncMode.Disabled;
            if (fault == "key")
                s.ApiKey = "wrong-key";
        });
        await using var _ = server;
        await using var __ = shop;
        if (fault == "offline")
        {
            var settings = await shop.Get<ISettingService>().LoadSettingAsync<LexwareOfficeSettings>();
            // The server is queried once while it is still reachable. The URL is then pointed at
            // loopback port 1, where the test expects no answer.
            await shop.Get<ILexwareOfficeService>().GetCountryClassificationsAsync(settings, 0);
            Environment.SetEnvironmentVariable("LEXWARE_API_URL", "http://127.0.0.1:1/");
        }

        // The validation case places an order with no lines, so net, tax and total are all 0.
        var order = fault == "validation"
            ? await PlaceOrderAsync(shop, "DE", 19, 0, 0)
            : await PlaceOrderAsync(shop, "DE", 19, 0, 0, ("SKU-E", 10, 1));
        var (record, result) = await ExportAsync(shop, order);

        // Every fault ends as a failed outcome with the record still pending. Only the offline
        // case leaves the attempt count at 0.
        Assert.Equal((Outcome.Failed, LexwareSyncStatus.Pending, fault == "offline" ? 0 : 1), (result.Outcome, record.Status, record.Attempts));
        Assert.Contains(fault switch { "key" => "401", "validation" => "lineItems", _ => "network failure" }, record.LastError);
        // The expected retry delay is 30 minutes when offline and 5 minutes after a counted
        // attempt. The window is computed after the export, so the stored time must lie within the
        // last minute before now plus the delay.
        var delay = fault == "offline" ? 30 : 5;
        // .Value throws if no next attempt was scheduled, which also fails the test.
        Assert.InRange(record.NextAttemptOnUtc.Value, DateTime.UtcNow.AddMinutes(delay - 1), DateTime.UtcNow.AddMinutes(delay));
        Assert.Contains(await shop.Get<IRepository<LexwareLog>>().GetAllAsync(),
            log => log.OrderId == order.Id && log.LogType == LexwareLogType.OrderUpload && log.LogLevel == LexwareLogLevel.Error);
        // In none of the cases may an invoice exist on the server.
        Assert.Empty((await server.StateAsync())["invoices"].AsArray());
    }
}

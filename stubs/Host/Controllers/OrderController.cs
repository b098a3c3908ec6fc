// Stand-in for nopCommerce's admin order pages (Admin/Order/List, Admin/Order/Edit/{id}): the order list, a form to place an order and the order
// details with the shop's operations, each through the stand-in order processing.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;

namespace Host.Controllers;

/// <summary>
/// The order form of the host
/// </summary>
public class PlaceOrderForm
{
    public string Email { get; set; } = "erika@example.com";
    public string FirstName { get; set; } = "Erika";
    public string LastName { get; set; } = "Mustermann";
    public string Company { get; set; }
    public string VatNumber { get; set; }
    public string Street { get; set; } = "Hauptstraße 1";
    public string Zip { get; set; } = "10115";
    public string City { get; set; } = "Berlin";
    public int CountryId { get; set; } = 1;
    public string ShipStreet { get; set; }
    public string ShipZip { get; set; }
    public string ShipCity { get; set; }
    public int ShipCountryId { get; set; } = 1;
    public string PaymentMethod { get; set; }
    public bool Paid { get; set; }
    public decimal Shipping { get; set; } = 4.90m;
    public string[] Name { get; set; } = [];
    public string[] Sku { get; set; } = [];
    public int[] Qty { get; set; } = [];
    public decimal[] Price { get; set; } = [];
    public decimal[] Rate { get; set; } = [];
}

/// <summary>
/// Represents the admin order pages of the host
/// </summary>
[Area("Admin")]
public class OrderController : Controller
{
    private T S<T>() => HttpContext.RequestServices.GetRequiredService<T>();

    private static decimal Net(decimal gross, decimal rate) => Math.Round(gross / (1 + rate / 100), 2);

    /// <summary>
    /// Loads every order into the page at once, whereas nopCommerce's list page holds only a search
    /// model and fetches the orders page by page through a separate request.
    /// </summary>
    public async Task<IActionResult> List()
    {
        ViewBag.Products = await S<IRepository<Product>>().GetAllAsync();
        return View(await S<IOrderService>().SearchOrdersAsync());
    }

    /// <summary>
    /// The controller itself works out the net prices, tax rates and totals, then hands the
    /// finished order and lines to order processing, whereas nopCommerce's checkout has
    /// PlaceOrderAsync build and total the order itself from the cart and a payment request.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> PlaceOrder(PlaceOrderForm form)
    {
        var products = S<IRepository<Product>>();
        var customers = S<IRepository<Customer>>();
        var addresses = S<IRepository<Address>>();
        var customer = customers.Table.FirstOrDefault(c => c.Email == form.Email);
        if (customer == null)
            await customers.InsertAsync(customer = new Customer { Email = form.Email, FirstName = form.FirstName, LastName = form.LastName });

        Address NewAddress(string street, string zip, string city, int countryId) => new()
        {
            FirstName = form.FirstName, LastName = form.LastName, Email = form.Email, Company = form.Company,
            Address1 = street, ZipPostalCode = zip, City = city, CountryId = countryId, CreatedOnUtc = DateTime.UtcNow
        };
        var billing = NewAddress(form.Street, form.Zip, form.City, form.CountryId);
        await addresses.InsertAsync(billing);
        var shipping = billing;
        if (!string.IsNullOrWhiteSpace(form.ShipStreet))
            await addresses.InsertAsync(shipping = NewAddress(form.ShipStreet, form.ShipZip, form.ShipCity, form.ShipCountryId));

        var taxes = new SortedDictionary<decimal, decimal>();
        var items = new List<OrderItem>();
        for (var i = 0; i < form.Name.Length; i++)
        {
            if (string.IsNullOrWhiteSpace(form.Name[i]) || form.Qty[i] <= 0)
                continue;
            var (name, sku, price, rate) = (form.Name[i], form.Sku[i], form.Price[i], form.Rate[i]);
            var product = products.Table.FirstOrDefault(p => p.Name == name && p.Sku == sku);
            if (product == null)
                await products.InsertAsync(product = new Product { Name = name, Sku = sku, Price = price, IsShipEnabled = true });
            var item = new OrderItem
            {
                ProductId = product.Id, Quantity = form.Qty[i], UnitPriceInclTax = price, UnitPriceExclTax = Net(price, rate),
                PriceInclTax = price * form.Qty[i], PriceExclTax = Net(price * form.Qty[i], rate)
            };
            taxes[rate] = taxes.GetValueOrDefault(rate) + item.PriceInclTax - item.PriceExclTax;
            items.Add(item);
        }
        if (items.Count == 0)
        {
            S<INotificationService>().ErrorNotification("The order has no lines");
            return RedirectToAction(nameof(List));
        }

        //shipping is taxed at the highest rate of the lines
        var shippingRate = taxes.Keys.Max();
        var shippingExcl = Net(form.Shipping, shippingRate);
        taxes[shippingRate] += form.Shipping - shippingExcl;

        var order = new Order
        {
            StoreId = (await S<IStoreContext>().GetCurrentStoreAsync()).Id,
            CustomerId = customer.Id,
            BillingAddressId = billing.Id,
            ShippingAddressId = shipping.Id,
            PaymentMethodSystemName = form.PaymentMethod,
            PaymentStatus = form.Paid ? PaymentStatus.Paid : PaymentStatus.Pending,
            CustomerTaxDisplayType = TaxDisplayType.IncludingTax,
            VatNumber = form.VatNumber,
            OrderSubtotalInclTax = items.Sum(item => item.PriceInclTax),
            OrderSubtotalExclTax = items.Sum(item => item.PriceExclTax),
            OrderShippingInclTax = form.Shipping,
            OrderShippingExclTax = shippingExcl,
            TaxRates = string.Concat(taxes.Select(tax => FormattableString.Invariant($"{tax.Key}:{tax.Value};"))),
            OrderTax = taxes.Values.Sum(),
            OrderTotal = items.Sum(item => item.PriceInclTax) + form.Shipping,
            CustomerLanguageId = (await S<ILanguageService>().GetAllLanguagesAsync()).First().Id,
            ShippingMethod = "Ground"
        };
        await S<IOrderProcessingService>().PlaceOrderAsync(order, items);

        return RedirectToAction(nameof(Edit), new { id = order.Id });
    }

    public async Task<IActionResult> Edit(int id)
    {
        var orderService = S<IOrderService>();
        var order = await orderService.GetOrderByIdAsync(id);
        // A missing order gives 404 here, while nopCommerce's order edit page redirects to the
        // order list.
        if (order == null)
            return NotFound();
        var products = S<IRepository<Product>>();
        ViewBag.Items = (await orderService.GetOrderItemsAsync(id)).Select(item => (item, products.Table.First(p => p.Id == item.ProductId))).ToList();
        ViewBag.Notes = await orderService.GetOrderNotesByOrderIdAsync(id);
        ViewBag.Shipments = await S<IShipmentService>().GetShipmentsByOrderIdAsync(id);
        return View(order);
    }

    [HttpPost]
    public async Task<IActionResult> Operation(int id, string op, decimal amount)
    {
        var order = await S<IOrderService>().GetOrderByIdAsync(id);
        var processing = S<IOrderProcessingService>();
        var shipments = S<IShipmentService>();
        try
        {
            switch (op)
            {
                case "paid": await processing.MarkOrderAsPaidAsync(order); break;
                case "ship":
                    var shipment = new Shipment { OrderId = id, TrackingNumber = $"TRACK-{id}", CreatedOnUtc = DateTime.UtcNow };
                    await shipments.InsertShipmentAsync(shipment);
                    await processing.ShipAsync(shipment, true);
                    break;
                case "deliver":
                    foreach (var sent in await shipments.GetShipmentsByOrderIdAsync(id, shipped: true, delivered: false))
                        await processing.DeliverAsync(sent, true);
                    break;
                case "complete": await processing.SetOrderStatusAsync(order, OrderStatus.Complete, true); break;
                case "cancel": await processing.CancelOrderAsync(order, true); break;
                case "refund": await processing.RefundOfflineAsync(order); break;
                case "partialrefund": await processing.PartiallyRefundOfflineAsync(order, amount); break;
            }
            S<INotificationService>().SuccessNotification($"Order {id}: {op} done");
        }
        catch (InvalidOperationException exception)
        {
            S<INotificationService>().ErrorNotification(exception.Message);
        }
        return RedirectToAction(nameof(Edit), new { id });
    }
}

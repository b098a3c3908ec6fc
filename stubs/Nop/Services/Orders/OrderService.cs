// Stand-in for nopCommerce's Nop.Services.Orders.OrderService: Order, OrderItem and OrderNote rows.
using System.Globalization;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Data;

namespace Nop.Services.Orders;

/// <summary>
/// Order service
/// </summary>
public partial class OrderService : IOrderService
{
    #region Fields

    private readonly IRepository<Order> _orderRepository;
    private readonly IRepository<OrderItem> _orderItemRepository;
    private readonly IRepository<OrderNote> _orderNoteRepository;
    private readonly IRepository<Product> _productRepository;

    #endregion

    #region Ctor

    public OrderService(IRepository<Order> orderRepository,
        IRepository<OrderItem> orderItemRepository,
        IRepository<OrderNote> orderNoteRepository,
        IRepository<Product> productRepository)
    {
        _orderRepository = orderRepository;
        _orderItemRepository = orderItemRepository;
        _orderNoteRepository = orderNoteRepository;
        _productRepository = productRepository;
    }

    #endregion

    #region Methods

    #region Orders

    /// <summary>
    /// Gets an order
    /// </summary>
    /// <param name="orderId">The order identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the order, or null</returns>
    public virtual async Task<Order> GetOrderByIdAsync(int orderId)
    {
        return await _orderRepository.GetByIdAsync(orderId);
    }

    /// <summary>
    /// Get orders by identifiers
    /// </summary>
    /// <param name="orderIds">Order identifiers</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the orders</returns>
    public virtual async Task<IList<Order>> GetOrdersByIdsAsync(int[] orderIds)
    {
        return await _orderRepository.GetByIdsAsync(orderIds);
    }

    /// <summary>
    /// Search orders (deleted orders excluded), newest first
    /// </summary>
    /// <param name="storeId">Store identifier; 0 to load all orders</param>
    /// <param name="createdFromUtc">Created date from (UTC); null to load all records</param>
    /// <param name="createdToUtc">Created date to (UTC); null to load all records</param>
    /// <param name="osIds">Order status identifiers; null to load all orders</param>
    /// <param name="psIds">Payment status identifiers; null to load all orders</param>
    /// <param name="ssIds">Shipping status identifiers; null to load all orders</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <param name="getOnlyTotalCount">A value in indicating whether you want to load only total number of records. Set to "true" if you don't want to load data from database</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the orders</returns>
    public virtual async Task<IPagedList<Order>> SearchOrdersAsync(int storeId = 0,
        DateTime? createdFromUtc = null, DateTime? createdToUtc = null,
        List<int> osIds = null, List<int> psIds = null, List<int> ssIds = null,
        int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false)
    {
        return await _orderRepository.GetAllPagedAsync(query =>
        {
            query = query.Where(order => !order.Deleted);

            if (storeId > 0)
                query = query.Where(order => order.StoreId == storeId);

            if (createdFromUtc.HasValue)
                query = query.Where(order => createdFromUtc.Value <= order.CreatedOnUtc);

            if (createdToUtc.HasValue)
                query = query.Where(order => createdToUtc.Value >= order.CreatedOnUtc);

            if (osIds != null && osIds.Any())
                query = query.Where(order => osIds.Contains(order.OrderStatusId));

            if (psIds != null && psIds.Any())
                query = query.Where(order => psIds.Contains(order.PaymentStatusId));

            if (ssIds != null && ssIds.Any())
                query = query.Where(order => ssIds.Contains(order.ShippingStatusId));

            return query.OrderByDescending(order => order.CreatedOnUtc).ThenByDescending(order => order.Id);
        }, pageIndex, pageSize, getOnlyTotalCount);
    }

    /// <summary>
    /// Inserts an order
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task InsertOrderAsync(Order order)
    {
        await _orderRepository.InsertAsync(order);
    }

    /// <summary>
    /// Updates the order
    /// </summary>
    /// <param name="order">The order</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task UpdateOrderAsync(Order order)
    {
        await _orderRepository.UpdateAsync(order);
    }

    /// <summary>
    /// Parse tax rates
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="taxRatesStr">Tax rates in nopCommerce's "rate:amount;" form (invariant culture)</param>
    /// <returns>Rates and amounts; at least the 0% rate</returns>
    public virtual SortedDictionary<decimal, decimal> ParseTaxRates(Order order, string taxRatesStr)
    {
        var taxRatesDictionary = new SortedDictionary<decimal, decimal>();

        if (!string.IsNullOrEmpty(taxRatesStr))
        {
            foreach (var line in taxRatesStr.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var taxes = line.Split(':');
                if (taxes.Length != 2)
                    continue;

                if (decimal.TryParse(taxes[0].Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var taxRate)
                    && decimal.TryParse(taxes[1].Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var taxValue))
                    taxRatesDictionary.TryAdd(taxRate, taxValue);
            }
        }

        //add at least one tax rate (0%)
        if (!taxRatesDictionary.Any())
            taxRatesDictionary.Add(decimal.Zero, decimal.Zero);

        return taxRatesDictionary;
    }

    #endregion

    #region Order items

    /// <summary>
    /// Gets a list of items of the order
    /// </summary>
    /// <param name="orderId">The order identifier</param>
    /// <param name="isNotReturnable">Value indicating whether this product is returnable; pass null to ignore</param>
    /// <param name="isShipEnabled">Value indicating whether the entity is ship enabled; pass null to ignore</param>
    /// <param name="vendorId">Vendor identifier; pass 0 to ignore</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the order items</returns>
    public virtual async Task<IList<OrderItem>> GetOrderItemsAsync(int orderId, bool? isNotReturnable = null, bool? isShipEnabled = null, int vendorId = 0)
    {
        if (orderId == 0)
            return new List<OrderItem>();

        var items = await _orderItemRepository.GetAllAsync(query => query
            .Where(item => item.OrderId == orderId)
            .OrderBy(item => item.Id));

        if (!isShipEnabled.HasValue)
            return items;

        var products = (await _productRepository.GetByIdsAsync(items.Select(item => item.ProductId).Distinct().ToList()))
            .ToDictionary(product => product.Id);

        return items
            .Where(item => products.TryGetValue(item.ProductId, out var product) && product.IsShipEnabled == isShipEnabled.Value)
            .ToList();
    }

    /// <summary>
    /// Inserts an order item
    /// </summary>
    /// <param name="orderItem">Order item</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task InsertOrderItemAsync(OrderItem orderItem)
    {
        await _orderItemRepository.InsertAsync(orderItem);
    }

    #endregion

    #region Order notes

    /// <summary>
    /// Gets a list of notes of the order
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <param name="displayToCustomer">Value indicating whether a customer can see a note; pass null to ignore</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the order notes</returns>
    public virtual async Task<IList<OrderNote>> GetOrderNotesByOrderIdAsync(int orderId, bool? displayToCustomer = null)
    {
        if (orderId == 0)
            return new List<OrderNote>();

        return await _orderNoteRepository.GetAllAsync(query =>
        {
            query = query.Where(note => note.OrderId == orderId);

            if (displayToCustomer.HasValue)
                query = query.Where(note => note.DisplayToCustomer == displayToCustomer.Value);

            return query.OrderBy(note => note.CreatedOnUtc).ThenBy(note => note.Id);
        });
    }

    /// <summary>
    /// Inserts an order note
    /// </summary>
    /// <param name="orderNote">The order note</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task InsertOrderNoteAsync(OrderNote orderNote)
    {
        await _orderNoteRepository.InsertAsync(orderNote);
    }

    #endregion

    #endregion
}

// Stand-in for nopCommerce's Nop.Services.Orders.IOrderService: orders, their items and notes.
using Nop.Core;
using Nop.Core.Domain.Orders;

namespace Nop.Services.Orders;

/// <summary>
/// Order service interface
/// </summary>
public partial interface IOrderService
{
    #region Orders

    /// <summary>
    /// Gets an order
    /// </summary>
    /// <param name="orderId">The order identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the order, or null</returns>
    Task<Order> GetOrderByIdAsync(int orderId);

    /// <summary>
    /// Get orders by identifiers
    /// </summary>
    /// <param name="orderIds">Order identifiers</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the orders</returns>
    Task<IList<Order>> GetOrdersByIdsAsync(int[] orderIds);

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
    Task<IPagedList<Order>> SearchOrdersAsync(int storeId = 0,
        DateTime? createdFromUtc = null, DateTime? createdToUtc = null,
        List<int> osIds = null, List<int> psIds = null, List<int> ssIds = null,
        int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false);

    /// <summary>
    /// Inserts an order
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task InsertOrderAsync(Order order);

    /// <summary>
    /// Updates the order
    /// </summary>
    /// <param name="order">The order</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task UpdateOrderAsync(Order order);

    /// <summary>
    /// Parse tax rates
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="taxRatesStr">Tax rates in nopCommerce's "rate:amount;" form (invariant culture)</param>
    /// <returns>Rates and amounts; at least the 0% rate</returns>
    SortedDictionary<decimal, decimal> ParseTaxRates(Order order, string taxRatesStr);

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
    Task<IList<OrderItem>> GetOrderItemsAsync(int orderId, bool? isNotReturnable = null, bool? isShipEnabled = null, int vendorId = 0);

    /// <summary>
    /// Inserts an order item
    /// </summary>
    /// <param name="orderItem">Order item</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task InsertOrderItemAsync(OrderItem orderItem);

    #endregion

    #region Order notes

    /// <summary>
    /// Gets a list of notes of the order
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <param name="displayToCustomer">Value indicating whether a customer can see a note; pass null to ignore</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the order notes</returns>
    Task<IList<OrderNote>> GetOrderNotesByOrderIdAsync(int orderId, bool? displayToCustomer = null);

    /// <summary>
    /// Inserts an order note
    /// </summary>
    /// <param name="orderNote">The order note</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task InsertOrderNoteAsync(OrderNote orderNote);

    #endregion
}

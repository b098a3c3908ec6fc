// Stand-in for nopCommerce's Nop.Services.Customers.ICustomerService: the shop's customers.
using Nop.Core.Domain.Customers;

namespace Nop.Services.Customers;

/// <summary>
/// Customer service interface
/// </summary>
public partial interface ICustomerService
{
    /// <summary>
    /// Gets a customer
    /// </summary>
    /// <param name="customerId">Customer identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the customer, or null</returns>
    Task<Customer> GetCustomerByIdAsync(int customerId);
}

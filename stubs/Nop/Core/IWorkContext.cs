// Stand-in for nopCommerce's Nop.Core.IWorkContext: the signed-in customer and the vendor they belong to.
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Vendors;

namespace Nop.Core;

/// <summary>
/// Represents work context
/// </summary>
public partial interface IWorkContext
{
    /// <summary>
    /// Gets the current customer
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the task result contains the current customer</returns>
    Task<Customer> GetCurrentCustomerAsync();

    /// <summary>
    /// Gets the current vendor (logged-in manager)
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the task result contains the vendor, or null when the customer is no vendor</returns>
    Task<Vendor> GetCurrentVendorAsync();
}

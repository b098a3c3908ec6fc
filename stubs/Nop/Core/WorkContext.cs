// Stand-in for nopCommerce's Nop.Core.WorkContext: the current customer is the first customer (the admin).
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Vendors;
using Nop.Data;

namespace Nop.Core;

/// <summary>
/// Represents work context
/// </summary>
public partial class WorkContext : IWorkContext
{
    #region Fields

    private readonly IRepository<Customer> _customerRepository;
    private readonly IRepository<Vendor> _vendorRepository;

    private Customer _cachedCustomer;

    #endregion

    #region Ctor

    public WorkContext(IRepository<Customer> customerRepository,
        IRepository<Vendor> vendorRepository)
    {
        _customerRepository = customerRepository;
        _vendorRepository = vendorRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the current customer
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the task result contains the first customer</returns>
    public virtual async Task<Customer> GetCurrentCustomerAsync()
    {
        if (_cachedCustomer != null)
            return _cachedCustomer;

        var customers = await _customerRepository.GetAllAsync(query => query.OrderBy(customer => customer.Id));
        _cachedCustomer = customers.FirstOrDefault();

        return _cachedCustomer;
    }

    /// <summary>
    /// Gets the current vendor (logged-in manager)
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the task result contains the vendor, or null when the customer is no vendor</returns>
    public virtual async Task<Vendor> GetCurrentVendorAsync()
    {
        var customer = await GetCurrentCustomerAsync();
        if (customer == null || customer.VendorId == 0)
            return null;

        return await _vendorRepository.GetByIdAsync(customer.VendorId);
    }

    #endregion
}

// Stand-in for nopCommerce's Nop.Core.Domain.Customers.Customer: a customer (the admin is one).
namespace Nop.Core.Domain.Customers;

/// <summary>
/// Represents a customer
/// </summary>
public partial class Customer : BaseEntity
{
    /// <summary>
    /// Gets or sets the email
    /// </summary>
    public string Email { get; set; }

    /// <summary>
    /// Gets or sets the customer first name
    /// </summary>
    public string FirstName { get; set; }

    /// <summary>
    /// Gets or sets the customer last name
    /// </summary>
    public string LastName { get; set; }

    /// <summary>
    /// Gets or sets the vendor identifier with which this customer is associated (manager)
    /// </summary>
    public int VendorId { get; set; }
}

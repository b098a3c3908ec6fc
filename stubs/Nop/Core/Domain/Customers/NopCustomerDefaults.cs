// Stand-in for nopCommerce's Nop.Core.Domain.Customers.NopCustomerDefaults: the attribute key of the admin's store scope.
namespace Nop.Core.Domain.Customers;

/// <summary>
/// Represents default values related to customers data
/// </summary>
public static partial class NopCustomerDefaults
{
    /// <summary>
    /// Gets a name of generic attribute to store the value of 'AdminAreaStoreScopeConfiguration'
    /// </summary>
    public static string AdminAreaStoreScopeConfigurationAttribute => "AdminAreaStoreScopeConfiguration";
}

// Stand-in for nopCommerce's Nop.Services.Common.IAddressService: the shop's addresses.
using Nop.Core.Domain.Common;

namespace Nop.Services.Common;

/// <summary>
/// Address service interface
/// </summary>
public partial interface IAddressService
{
    /// <summary>
    /// Gets a address
    /// </summary>
    /// <param name="addressId">Address identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the address, or null</returns>
    Task<Address> GetAddressByIdAsync(int addressId);
}

// Stand-in for nopCommerce's Nop.Services.Common.AddressService: Address rows.
using Nop.Core.Domain.Common;
using Nop.Data;

namespace Nop.Services.Common;

/// <summary>
/// Address service
/// </summary>
public partial class AddressService : IAddressService
{
    #region Fields

    private readonly IRepository<Address> _addressRepository;

    #endregion

    #region Ctor

    public AddressService(IRepository<Address> addressRepository)
    {
        _addressRepository = addressRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets a address
    /// </summary>
    /// <param name="addressId">Address identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the address, or null</returns>
    public virtual async Task<Address> GetAddressByIdAsync(int addressId)
    {
        return await _addressRepository.GetByIdAsync(addressId);
    }

    #endregion
}

// Stand-in for nopCommerce's Nop.Services.Shipping.ShipmentService: Shipment rows (the stand-in ships whole orders, so there are no shipment items).
using Nop.Core.Domain.Shipping;
using Nop.Data;

namespace Nop.Services.Shipping;

/// <summary>
/// Shipment service
/// </summary>
public partial class ShipmentService : IShipmentService
{
    #region Fields

    private readonly IRepository<Shipment> _shipmentRepository;

    #endregion

    #region Ctor

    public ShipmentService(IRepository<Shipment> shipmentRepository)
    {
        _shipmentRepository = shipmentRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets a list of order shipments
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <param name="shipped">A value indicating whether to count only shipped or not shipped shipments; pass null to ignore</param>
    /// <param name="readyForPickup">A value indicating whether to load only ready for pickup shipments; pass null to ignore</param>
    /// <param name="delivered">A value indicating whether to load only delivered shipments; pass null to ignore</param>
    /// <param name="vendorId">Vendor identifier; pass 0 to ignore</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the shipments</returns>
    public virtual async Task<IList<Shipment>> GetShipmentsByOrderIdAsync(int orderId, bool? shipped = null, bool? readyForPickup = null, bool? delivered = null, int vendorId = 0)
    {
        if (orderId == 0)
            return new List<Shipment>();

        return await _shipmentRepository.GetAllAsync(query =>
        {
            query = query.Where(shipment => shipment.OrderId == orderId);

            if (shipped.HasValue)
                query = query.Where(shipment => shipment.ShippedDateUtc.HasValue == shipped.Value);

            if (delivered.HasValue)
                query = query.Where(shipment => shipment.DeliveryDateUtc.HasValue == delivered.Value);

            return query.OrderBy(shipment => shipment.CreatedOnUtc);
        });
    }

    /// <summary>
    /// Inserts a shipment
    /// </summary>
    /// <param name="shipment">Shipment</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task InsertShipmentAsync(Shipment shipment)
    {
        await _shipmentRepository.InsertAsync(shipment);
    }

    /// <summary>
    /// Updates the shipment
    /// </summary>
    /// <param name="shipment">Shipment</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task UpdateShipmentAsync(Shipment shipment)
    {
        await _shipmentRepository.UpdateAsync(shipment);
    }

    #endregion
}

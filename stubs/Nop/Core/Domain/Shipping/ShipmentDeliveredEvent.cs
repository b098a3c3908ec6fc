// Stand-in for nopCommerce's Nop.Core.Domain.Shipping.ShipmentDeliveredEvent: published when a shipment has been delivered.
namespace Nop.Core.Domain.Shipping;

/// <summary>
/// Shipment delivered event
/// </summary>
public partial class ShipmentDeliveredEvent
{
    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="shipment">Shipment</param>
    public ShipmentDeliveredEvent(Shipment shipment)
    {
        Shipment = shipment;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Shipment
    /// </summary>
    public Shipment Shipment { get; }

    #endregion
}

// Stand-in for nopCommerce's Nop.Core.Domain.Shipping.ShipmentSentEvent: published when a shipment has been sent.
namespace Nop.Core.Domain.Shipping;

/// <summary>
/// Shipment sent event
/// </summary>
public partial class ShipmentSentEvent
{
    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="shipment">Shipment</param>
    public ShipmentSentEvent(Shipment shipment)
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

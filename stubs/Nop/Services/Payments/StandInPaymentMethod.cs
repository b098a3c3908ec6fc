// Stand-in for the payment method plug-ins of a nopCommerce shop: the two offline methods every shop here has.
using Nop.Services.Plugins;

namespace Nop.Services.Payments;

/// <summary>
/// Represents an offline payment method of the stand-in shop
/// </summary>
public partial class StandInPaymentMethod : BasePlugin, IPaymentMethod
{
    #region Ctor

    /// <summary>
    /// Create the payment method
    /// </summary>
    /// <param name="systemName">System name</param>
    /// <param name="friendlyName">Friendly name</param>
    public StandInPaymentMethod(string systemName, string friendlyName)
    {
        PluginDescriptor = new PluginDescriptor(typeof(StandInPaymentMethod))
        {
            SystemName = systemName,
            FriendlyName = friendlyName,
            Group = "Payment methods",
            Installed = true
        };
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the payment methods of the stand-in shop: check / money order and manual credit card processing
    /// </summary>
    public static IList<StandInPaymentMethod> All { get; } = new List<StandInPaymentMethod>
    {
        new("Payments.CheckMoneyOrder", "Check / Money Order"),
        new("Payments.Manual", "Credit Card")
    };

    #endregion
}

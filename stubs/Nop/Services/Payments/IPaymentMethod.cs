// Stand-in for nopCommerce's Nop.Services.Payments.IPaymentMethod: a payment method plug-in (only what the shop's lists show).
using Nop.Services.Plugins;

namespace Nop.Services.Payments;

/// <summary>
/// Provides an interface for creating payment gateways and methods
/// </summary>
public partial interface IPaymentMethod : IPlugin
{
}

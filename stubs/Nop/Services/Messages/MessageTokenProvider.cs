// Stand-in for nopCommerce's Nop.Services.Messages.MessageTokenProvider: the common store, order and customer tokens.
using System.Globalization;
using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Payments;

namespace Nop.Services.Messages;

/// <summary>
/// Message token provider
/// </summary>
public partial class MessageTokenProvider : IMessageTokenProvider
{
    #region Fields

    private readonly IAddressService _addressService;
    private readonly ICustomerService _customerService;
    private readonly ILanguageService _languageService;
    private readonly IPaymentPluginManager _paymentPluginManager;
    private readonly IWebHelper _webHelper;

    #endregion

    #region Ctor

    public MessageTokenProvider(IAddressService addressService,
        ICustomerService customerService,
        ILanguageService languageService,
        IPaymentPluginManager paymentPluginManager,
        IWebHelper webHelper)
    {
        _addressService = addressService;
        _customerService = customerService;
        _languageService = languageService;
        _paymentPluginManager = paymentPluginManager;
        _webHelper = webHelper;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets the culture of a language
    /// </summary>
    /// <param name="languageId">Language identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the culture; the invariant culture when the language has none</returns>
    protected virtual async Task<CultureInfo> GetCultureAsync(int languageId)
    {
        var language = await _languageService.GetLanguageByIdAsync(languageId);

        return string.IsNullOrEmpty(language?.LanguageCulture)
            ? CultureInfo.InvariantCulture
            : CultureInfo.GetCultureInfo(language.LanguageCulture);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Add store tokens
    /// </summary>
    /// <param name="tokens">List of already added tokens</param>
    /// <param name="store">Store</param>
    /// <param name="emailAccount">Email account</param>
    /// <param name="languageId">Language identifier</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual Task AddStoreTokensAsync(IList<Token> tokens, Store store, EmailAccount emailAccount, int languageId)
    {
        ArgumentNullException.ThrowIfNull(emailAccount);

        tokens.Add(new Token("Store.Name", store?.Name));
        tokens.Add(new Token("Store.URL", string.IsNullOrEmpty(store?.Url) ? _webHelper.GetStoreLocation() : store.Url, true));
        tokens.Add(new Token("Store.Email", emailAccount.Email));

        return Task.CompletedTask;
    }

    /// <summary>
    /// Add order tokens
    /// </summary>
    /// <param name="tokens">List of already added tokens</param>
    /// <param name="order">Order</param>
    /// <param name="languageId">Language identifier</param>
    /// <param name="vendorId">Vendor identifier</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task AddOrderTokensAsync(IList<Token> tokens, Order order, int languageId, int vendorId = 0)
    {
        ArgumentNullException.ThrowIfNull(order);

        var culture = await GetCultureAsync(languageId);
        var billingAddress = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
        var paymentMethod = await _paymentPluginManager.LoadPluginBySystemNameAsync(order.PaymentMethodSystemName);

        tokens.Add(new Token("Order.OrderNumber", order.CustomOrderNumber));
        tokens.Add(new Token("Order.CustomerFullName", $"{billingAddress?.FirstName} {billingAddress?.LastName}".Trim()));
        tokens.Add(new Token("Order.CustomerEmail", billingAddress?.Email));
        tokens.Add(new Token("Order.BillingFirstName", billingAddress?.FirstName));
        tokens.Add(new Token("Order.BillingLastName", billingAddress?.LastName));
        tokens.Add(new Token("Order.BillingEmail", billingAddress?.Email));
        tokens.Add(new Token("Order.BillingCompany", billingAddress?.Company));
        tokens.Add(new Token("Order.VatNumber", order.VatNumber));
        tokens.Add(new Token("Order.PaymentMethod", paymentMethod?.PluginDescriptor.FriendlyName ?? order.PaymentMethodSystemName));
        tokens.Add(new Token("Order.CreatedOn", order.CreatedOnUtc.ToString("D", culture)));
        tokens.Add(new Token("Order.OrderTotal", order.OrderTotal.ToString("N2", culture)));
    }

    /// <summary>
    /// Add customer tokens
    /// </summary>
    /// <param name="tokens">List of already added tokens</param>
    /// <param name="customerId">Customer identifier</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task AddCustomerTokensAsync(IList<Token> tokens, int customerId)
    {
        if (customerId <= 0)
            throw new ArgumentOutOfRangeException(nameof(customerId));

        var customer = await _customerService.GetCustomerByIdAsync(customerId);
        if (customer == null)
            return;

        tokens.Add(new Token("Customer.Email", customer.Email));
        tokens.Add(new Token("Customer.FullName", $"{customer.FirstName} {customer.LastName}".Trim()));
    }

    #endregion
}

// Stand-in for nopCommerce's installation service: seeds the data that any shop has (store, languages, countries, currency,
// e-mail account, the admin customer), shared by the host example and the tests.
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Configuration;

namespace Nop.Services.Installation;

/// <summary>
/// Represents the installation service of the stand-in shop
/// </summary>
public class InstallationService
{
    #region Fields

    private readonly IRepository<Country> _countryRepository;
    private readonly IRepository<Currency> _currencyRepository;
    private readonly IRepository<Customer> _customerRepository;
    private readonly IRepository<EmailAccount> _emailAccountRepository;
    private readonly IRepository<Language> _languageRepository;
    private readonly IRepository<Store> _storeRepository;
    private readonly ISettingService _settingService;

    #endregion

    #region Ctor

    public InstallationService(IRepository<Country> countryRepository,
        IRepository<Currency> currencyRepository,
        IRepository<Customer> customerRepository,
        IRepository<EmailAccount> emailAccountRepository,
        IRepository<Language> languageRepository,
        IRepository<Store> storeRepository,
        ISettingService settingService)
    {
        _countryRepository = countryRepository;
        _currencyRepository = currencyRepository;
        _customerRepository = customerRepository;
        _emailAccountRepository = emailAccountRepository;
        _languageRepository = languageRepository;
        _storeRepository = storeRepository;
        _settingService = settingService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Seed the required data once; a database that already has a store is left as it is
    /// </summary>
    /// <param name="storeUrl">URL of the store</param>
    /// <returns>True when the data was seeded now</returns>
    public virtual async Task<bool> InstallRequiredDataAsync(string storeUrl = "http://127.0.0.1/")
    {
        // This stub seeds only a store, two languages, four countries, one currency, one e-mail
        // account and one admin customer, with no password or roles. The nopCommerce installer
        // instead takes the admin's e-mail and password as arguments and seeds far more, including
        // customer roles, settings and message templates.
        if (_storeRepository.Table.Any())
            return false;

        await _storeRepository.InsertAsync(new Store { Name = "Stand-in shop", Url = storeUrl });

        await _languageRepository.InsertAsync(new List<Language>
        {
            new() { Name = "Deutsch", LanguageCulture = "de-DE", UniqueSeoCode = "de", Published = true, DisplayOrder = 1 },
            new() { Name = "English", LanguageCulture = "en-US", UniqueSeoCode = "en", Published = true, DisplayOrder = 2 }
        });

        await _countryRepository.InsertAsync(new List<Country>
        {
            new() { Name = "Germany", TwoLetterIsoCode = "DE", ThreeLetterIsoCode = "DEU", Published = true, DisplayOrder = 1 },
            new() { Name = "Austria", TwoLetterIsoCode = "AT", ThreeLetterIsoCode = "AUT", Published = true, DisplayOrder = 2 },
            new() { Name = "France", TwoLetterIsoCode = "FR", ThreeLetterIsoCode = "FRA", Published = true, DisplayOrder = 3 },
            new() { Name = "Switzerland", TwoLetterIsoCode = "CH", ThreeLetterIsoCode = "CHE", Published = true, DisplayOrder = 4 }
        });

        var currency = new Currency { Name = "Euro", CurrencyCode = "EUR", Published = true };
        await _currencyRepository.InsertAsync(currency);
        await _settingService.SaveSettingAsync(new CurrencySettings { PrimaryStoreCurrencyId = currency.Id });

        var emailAccount = new EmailAccount { Email = "shop@example.com", DisplayName = "Stand-in shop", Host = "localhost", Port = 25 };
        await _emailAccountRepository.InsertAsync(emailAccount);
        await _settingService.SaveSettingAsync(new EmailAccountSettings { DefaultEmailAccountId = emailAccount.Id });

        await _customerRepository.InsertAsync(new Customer { Email = "admin@example.com", FirstName = "Shop", LastName = "Admin" });

        return true;
    }

    #endregion
}

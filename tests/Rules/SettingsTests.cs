/*
 * Tests the defaults saved on install and the settings controller's save and load. Each save goes
 * through Configure in its own DI scope, with a ScopedStoreContext that makes the controller act
 * as if the admin had picked that store scope. The override tests rely on the order of the three
 * saves: all stores first, then two saves for store 1.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Controllers;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Models;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Xunit;

namespace MelveVo.Plugin.Misc.LexwareOffice.Tests.Rules;

public class SettingsTests
{
    /// <summary>
    /// The admin's store switcher set to one store scope
    /// </summary>
    private class ScopedStoreContext(IGenericAttributeService genericAttributeService, IRepository<Store> storeRepository, IWorkContext workContext, int scope)
        : StoreContext(genericAttributeService, storeRepository, workContext)
    {
        /// <summary>
        /// A fixed scope; 0 is the all-stores scope and any other value is that store's id.
        /// </summary>
        public override Task<int> GetActiveStoreScopeConfigurationAsync() => Task.FromResult(scope);
    }

    /// <summary>
    /// Each save gets a fresh DI scope, as a separate admin request would. The store context is
    /// passed in explicitly so the controller uses it in place of the registered one.
    /// </summary>
    private static async Task SaveAsync(TestShop shop, int scope, ConfigurationModel model)
    {
        using var request = shop.NewScope();
        var storeContext = ActivatorUtilities.CreateInstance<ScopedStoreContext>(request.ServiceProvider, scope);
        var controller = ActivatorUtilities.CreateInstance<LexwareOfficeSettingsController>(request.ServiceProvider, storeContext);
        await controller.Configure(model);
    }

    [Fact]
    public async Task Install_wires_the_services_and_saves_the_defaults_the_jobs_start_from()
    {
        await using var shop = await TestShop.CreateAsync();
        Assert.NotNull(shop.Get<ILexwareOfficeService>());

        var settings = await shop.Get<ISettingService>().LoadSettingAsync<LexwareOfficeSettings>();
        // After install the plugin is off and exports are triggered when an order is paid.
        // MaxUploadAttempts allows one attempt per retry delay plus the first one. Logging is on
        // for everything and kept 30 days. The export start is the install time.
        Assert.False(settings.Enabled);
        Assert.Equal(ExportTrigger.OrderPaid, settings.ExportTrigger);
        Assert.Equal(LexwareOfficeDefaults.RetryDelays.Length + 1, settings.MaxUploadAttempts);
        Assert.Equal((IntegrationLogMode.All, 30), (settings.LogMode, settings.LogRetentionDays));
        Assert.InRange(settings.ExportFromDateUtc, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(1));
    }

    [Fact]
    public async Task Configure_saves_store_overrides_over_the_all_stores_values()
    {
        await using var shop = await TestShop.CreateAsync();
        // The excluded list is trimmed, deduplicated without regard to case, and cleared of empty
        // entries, so it is saved as "Payments.Manual".
        await SaveAsync(shop, 0, new ConfigurationModel
        {
            MaxUploadAttempts = 7,
            SkipZeroTotalOrders = true,
            SelectedExcludedPaymentMethods = [" Payments.Manual ", "payments.manual", ""]
        });
        // The store scope saves its overrides. A MaxUploadAttempts of 0 comes back as 1 for the
        // store. SkipZeroTotalOrders has no override here, so the store inherits true from the
        // all-stores values.
        await SaveAsync(shop, 1, new ConfigurationModel
        {
            MaxUploadAttempts = 0,
            MaxUploadAttempts_OverrideForStore = true,
            SelectedExcludedPaymentMethods = ["Payments.Other"],
            ExcludedPaymentMethods_OverrideForStore = true
        });

        var settingService = shop.Get<ISettingService>();
        var all = await settingService.LoadSettingAsync<LexwareOfficeSettings>();
        var store = await settingService.LoadSettingAsync<LexwareOfficeSettings>(1);
        Assert.Equal((7, "Payments.Manual", true), (all.MaxUploadAttempts, all.ExcludedPaymentMethods, all.SkipZeroTotalOrders));
        Assert.Equal((1, "Payments.Other", true), (store.MaxUploadAttempts, store.ExcludedPaymentMethods, store.SkipZeroTotalOrders));

        //saving the store scope without the override flag drops the store's value
        await SaveAsync(shop, 1, new ConfigurationModel { MaxUploadAttempts = 3, MaxUploadAttempts_OverrideForStore = true });
        store = await settingService.LoadSettingAsync<LexwareOfficeSettings>(1);
        // Only MaxUploadAttempts carried an override flag, so the store now reads 3 while its
        // excluded methods fall back to "Payments.Manual". The all-stores value stays 7.
        Assert.Equal((3, "Payments.Manual"), (store.MaxUploadAttempts, store.ExcludedPaymentMethods));
        Assert.Equal(7, (await settingService.LoadSettingAsync<LexwareOfficeSettings>()).MaxUploadAttempts);
    }

    [Fact]
    public async Task Configure_page_keeps_the_saved_print_layout_and_posting_category_while_not_connected()
    {
        await using var shop = await TestShop.CreateAsync();
        var settingService = shop.Get<ISettingService>();
        var settings = await settingService.LoadSettingAsync<LexwareOfficeSettings>();
        (settings.PrintLayoutId, settings.PostingCategoryId) = ("layout-1", "category-1");
        await settingService.SaveSettingAsync(settings);

        using var request = shop.NewScope();
        var controller = ActivatorUtilities.CreateInstance<LexwareOfficeSettingsController>(request.ServiceProvider);
        // Opening the page while not connected still lists the saved print layout and posting
        // category, each exactly once and selected. Saving the page again therefore does not lose
        // them.
        var model = Assert.IsType<ConfigurationModel>(Assert.IsType<ViewResult>(await controller.Configure()).Model);

        Assert.False(model.IsConnected);
        Assert.Equal("layout-1", Assert.Single(model.AvailablePrintLayouts, item => item.Selected).Value);
        Assert.Equal("category-1", Assert.Single(model.AvailablePostingCategories, item => item.Selected).Value);
    }
}

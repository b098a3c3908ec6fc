// Stand-in for nopCommerce's start-up (NopEngine.ConfigureServices / ConfigureRequestPipeline): the composition root of the stand-in
// shop, shared by the host example and the tests.
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Events;
using Nop.Services.Helpers;
using Nop.Services.Installation;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;

namespace Nop;

/// <summary>
/// Represents the composition root of the nopCommerce stand-in
/// </summary>
public static partial class NopStandIn
{
    #region Fields

    /// <summary>
    /// Gets the file name of the SQLite database in the data directory
    /// </summary>
    public const string DatabaseFileName = "nopstandin.sqlite";

    #endregion

    #region Utilities

    /// <summary>
    /// Gets the loadable types of an assembly
    /// </summary>
    /// <param name="assembly">Assembly</param>
    /// <returns>Non-abstract classes</returns>
    private static IEnumerable<Type> GetClasses(Assembly assembly)
    {
        return assembly.GetTypes().Where(type => type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition);
    }

    /// <summary>
    /// Register the settings classes: each resolved per scope through ISettingService, with the current store's values
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="assemblies">Assemblies with settings classes</param>
    private static void AddSettings(IServiceCollection services, IEnumerable<Assembly> assemblies)
    {
        var settingsTypes = assemblies.SelectMany(GetClasses)
            .Where(type => typeof(ISettings).IsAssignableFrom(type))
            .Distinct();

        foreach (var settingsType in settingsTypes)
        {
            services.AddScoped(settingsType, serviceProvider =>
            {
                var store = serviceProvider.GetRequiredService<IStoreContext>().GetCurrentStoreAsync().GetAwaiter().GetResult();

                return serviceProvider.GetRequiredService<ISettingService>()
                    .LoadSettingAsync(settingsType, store?.Id ?? 0).GetAwaiter().GetResult();
            });
        }
    }

    /// <summary>
    /// Register the event consumers of a plugin assembly
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="assembly">Plugin assembly</param>
    private static void AddConsumers(IServiceCollection services, Assembly assembly)
    {
        foreach (var consumerType in GetClasses(assembly))
        {
            var consumerInterfaces = consumerType.GetInterfaces()
                .Where(type => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IConsumer<>));

            foreach (var consumerInterface in consumerInterfaces)
                services.AddScoped(consumerInterface, consumerType);
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Add the services of the nopCommerce stand-in, then the plugins' event consumers and startups
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration of the application</param>
    /// <param name="dataDirectory">Directory of the SQLite database and the list of installed plugins</param>
    /// <param name="pluginAssemblies">Plugin assemblies</param>
    /// <returns>Collection of service descriptors</returns>
    public static IServiceCollection AddNopStandIn(this IServiceCollection services, IConfiguration configuration, string dataDirectory,
        params Assembly[] pluginAssemblies)
    {
        dataDirectory = Path.GetFullPath(dataDirectory);
        Directory.CreateDirectory(dataDirectory);

        //data
        services.AddSingleton(new NopDataSettings
        {
            ConnectionString = new SqliteConnectionStringBuilder { DataSource = Path.Combine(dataDirectory, DatabaseFileName) }.ToString()
        });
        services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
        services.AddScoped<IMigrationManager, MigrationManager>();

        //core
        services.AddHttpContextAccessor();
        services.AddSingleton<IStaticCacheManager, MemoryStaticCacheManager>();
        services.AddSingleton<INopFileProvider>(serviceProvider =>
            new NopFileProvider(serviceProvider.GetService<IWebHostEnvironment>()?.ContentRootPath ?? Path.GetDirectoryName(dataDirectory)));
        services.AddScoped<IWebHelper, WebHelper>();
        services.AddScoped<IWorkContext, WorkContext>();
        services.AddScoped<IStoreContext, StoreContext>();

        //plugins
        services.AddSingleton(new PluginsInfo(Path.Combine(dataDirectory, NopPluginDefaults.PluginsInfoFileName), pluginAssemblies));
        services.AddScoped<IPluginService, PluginService>();
        services.AddScoped<IPaymentPluginManager, PaymentPluginManager>();

        //services
        services.AddScoped<IEventPublisher, EventPublisher>();
        services.AddScoped<ILogger, DefaultLogger>();
        services.AddScoped<ISettingService, SettingService>();
        services.AddScoped<ILanguageService, LanguageService>();
        services.AddScoped<ILocalizationService, LocalizationService>();
        services.AddScoped<IStoreService, StoreService>();
        services.AddScoped<ICountryService, CountryService>();
        services.AddScoped<ICurrencyService, CurrencyService>();
        services.AddScoped<ICustomerService, CustomerService>();
        services.AddScoped<IProductService, ProductService>();
        services.AddScoped<IAddressService, AddressService>();
        services.AddScoped<IGenericAttributeService, GenericAttributeService>();
        services.AddScoped<IPdfService, PdfService>();
        services.AddScoped<IDownloadService, DownloadService>();
        services.AddScoped<IDateTimeHelper, DateTimeHelper>();
        services.AddScoped<IOrderService, OrderService>();
        services.AddScoped<IOrderProcessingService, OrderProcessingService>();
        services.AddScoped<IGiftCardService, GiftCardService>();
        services.AddScoped<IRewardPointService, RewardPointService>();
        services.AddScoped<IShipmentService, ShipmentService>();
        services.AddScoped<IEmailAccountService, EmailAccountService>();
        services.AddScoped<IMessageTemplateService, MessageTemplateService>();
        services.AddScoped<IMessageTokenProvider, MessageTokenProvider>();
        services.AddScoped<IWorkflowMessageService, WorkflowMessageService>();
        services.AddScoped<NotificationService>();
        services.AddScoped<INotificationService>(serviceProvider => serviceProvider.GetRequiredService<NotificationService>());
        services.AddScoped<IPermissionService, PermissionService>();
        services.AddScoped<IScheduleTaskService, ScheduleTaskService>();
        services.AddScoped<InstallationService>();

        //settings
        AddSettings(services, pluginAssemblies.Prepend(typeof(NopStandIn).Assembly));

        //plugins' consumers and startups
        foreach (var assembly in pluginAssemblies)
            AddConsumers(services, assembly);

        var startups = pluginAssemblies.SelectMany(GetClasses)
            .Where(type => typeof(INopStartup).IsAssignableFrom(type))
            .Select(type => (INopStartup)Activator.CreateInstance(type))
            .OrderBy(startup => startup.Order)
            .ToList();

        foreach (var startup in startups)
        {
            startup.ConfigureServices(services, configuration);
            services.AddSingleton(startup);
        }

        return services;
    }

    /// <summary>
    /// Start the nopCommerce stand-in: set the engine that resolves services and create the host tables
    /// </summary>
    /// <param name="serviceProvider">Root service provider</param>
    public static void UseNopStandIn(this IServiceProvider serviceProvider)
    {
        EngineContext.Replace(new NopEngine(serviceProvider));

        NopDbInitializer.CreateHostTables(serviceProvider.GetRequiredService<NopDataSettings>());
    }

    /// <summary>
    /// Start the nopCommerce stand-in (see the IServiceProvider overload), then let the plugins' startups configure the request pipeline
    /// </summary>
    /// <param name="application">Builder for configuring an application's request pipeline</param>
    public static void UseNopStandIn(this IApplicationBuilder application)
    {
        application.ApplicationServices.UseNopStandIn();

        foreach (var startup in application.ApplicationServices.GetServices<INopStartup>())
            startup.Configure(application);
    }

    #endregion
}

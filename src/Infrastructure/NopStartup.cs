using MelveVo.Plugin.Misc.LexwareOffice.Factories;
using MelveVo.Plugin.Misc.LexwareOffice.Logger;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.LexwareOffice.Infrastructure;

/// <summary>
/// Represents object for the configuring services on application startup
/// </summary>
public class NopStartup : INopStartup
{
    /// <summary>
    /// Add and configure any of the middleware
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        //the callers check the showDebugInfo setting before they log
        services.AddSingleton(new ZENDATRALogger(true));
        services.AddHttpClient<LexwareHttpClient>();

        services.AddScoped<ILexwareLogService, LexwareLogService>();
        services.AddScoped<ILexwareOrderSyncService, LexwareOrderSyncService>();
        services.AddScoped<ILexwareTaxMappingService, LexwareTaxMappingService>();
        services.AddScoped<ILexwareOfficeService, LexwareOfficeService>();
        services.AddScoped<LexwareInvoiceBuilder>();
        services.AddScoped<LexwareModelFactory>();
        services.AddScoped<LexwareOfficePlugin>();
    }

    /// <summary>
    /// Configure the using of added middleware
    /// </summary>
    /// <param name="application">Builder for configuring an application's request pipeline</param>
    public void Configure(IApplicationBuilder application)
    {
    }

    /// <summary>
    /// Gets order of this startup configuration implementation
    /// </summary>
    public int Order => 3000;
}

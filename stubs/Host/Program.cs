// Stand-in for the nopCommerce web application that hosts the plug-in: composition root, first-start installation (two stores), routes,
// the plug-in's Razor views compiled at run time from ~/Plugins/MelveVo.Misc.LexwareOffice/Views/ and the schedule task timer.
using System.Globalization;
using MelveVo.Plugin.Misc.LexwareOffice;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using Nop;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Installation;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

// Every thread uses the invariant culture whatever the admin's language, whereas nopCommerce sets
// the culture per request from the working language.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;

var builder = WebApplication.CreateBuilder(args);
var contentRoot = builder.Environment.ContentRootPath;
var pluginAssembly = typeof(LexwareOfficePlugin).Assembly;

builder.Services.AddNopStandIn(builder.Configuration, Path.Combine(contentRoot, "App_Data"), pluginAssembly);
builder.Services.AddControllersWithViews(options => options.Filters.Add(new AutoValidateAntiforgeryTokenAttribute()))
    .AddApplicationPart(pluginAssembly)
    .AddRazorRuntimeCompilation(options => options.FileProviders.Add(new PluginViewsFileProvider(
        "/Plugins/MelveVo.Misc.LexwareOffice/Views/", new PhysicalFileProvider(Path.GetFullPath(Path.Combine(contentRoot, "..", "..", "src", "Views"))))));
builder.Services.Configure<Microsoft.AspNetCore.Mvc.Razor.RazorViewEngineOptions>(options => options.AreaViewLocationFormats.Add("/Views/{1}/{0}.cshtml"));
builder.Services.AddHostedService<TaskTimer>();

var app = builder.Build();
app.UseNopStandIn();

await using (var scope = app.Services.CreateAsyncScope())
{
    if (await scope.ServiceProvider.GetRequiredService<InstallationService>().InstallRequiredDataAsync((app.Configuration["urls"] ?? "http://127.0.0.1:5080").Split(';')[0].TrimEnd('/') + "/"))
    {
        await scope.ServiceProvider.GetRequiredService<IRepository<Product>>().InsertAsync(new List<Product>
        {
            new() { Name = "Coffee mug", Sku = "MUG-01", Price = 11.90m, IsShipEnabled = true },
            new() { Name = "Book: Accounting basics", Sku = "BOOK-01", Price = 24.99m, IsShipEnabled = true },
            new() { Name = "Gift wrapping", Sku = "WRAP", Price = 2.50m }
        });
        await scope.ServiceProvider.GetRequiredService<IRepository<Store>>().InsertAsync(new Store { Name = "Second shop", Url = "http://second-shop.localhost/" });
    }
    await scope.ServiceProvider.GetRequiredService<IPluginService>().InstallPluginAsync(PluginLog.SystemName);
}

app.UseRouting();
app.MapControllerRoute("areas", "{area:exists}/{controller}/{action}/{id?}");
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
app.Run();

/// <summary>
/// Shows the files of one folder under a path prefix (the plug-in's views under ~/Plugins/{SystemName}/Views/)
/// </summary>
internal sealed class PluginViewsFileProvider(string prefix, IFileProvider inner) : IFileProvider
{
    private string Map(string path) => path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? path[prefix.Length..] : null;

    public IFileInfo GetFileInfo(string subpath) => Map(subpath) is { } path ? inner.GetFileInfo(path) : new NotFoundFileInfo(subpath);

    public IDirectoryContents GetDirectoryContents(string subpath) =>
        Map(subpath.TrimEnd('/') + "/") is { } path ? inner.GetDirectoryContents(path) : NotFoundDirectoryContents.Singleton;

    public IChangeToken Watch(string filter) => Map(filter) is { } path ? inner.Watch(path) : NullChangeToken.Singleton;
}

/// <summary>
/// Runs the due schedule tasks every minute, as nopCommerce's task runner does
/// </summary>
internal sealed class TaskTimer(IServiceProvider serviceProvider) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Due tasks are checked only once a minute, whereas nopCommerce's scheduler gives each
        // task its own timer at that task's interval.
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(60));
        while (await timer.WaitForNextTickAsync(stoppingToken))
            await ScheduleTaskRunner.RunDueTasksAsync(serviceProvider);
    }
}

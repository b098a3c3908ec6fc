using MelveVo.Plugin.Misc.LexwareOffice;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop;
using Nop.Services.Installation;
using Nop.Services.Plugins;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MelveVo.Plugin.Misc.LexwareOffice.Tests;

/// <summary>
/// A fresh stand-in shop on its own SQLite file, wired by the host's composition root, with the plug-in installed
/// </summary>
public sealed class TestShop : IAsyncDisposable
{
    private readonly ServiceProvider _root;
    private readonly string _rootDirectory;

    public string DataDirectory { get; }
    public IServiceScope Scope { get; }
    public IServiceProvider Services => Scope.ServiceProvider;

    private TestShop(IDictionary<string, string> configuration)
    {
        _rootDirectory = Path.Combine(Path.GetTempPath(), "lexware-tests", Guid.NewGuid().ToString("N"));
        DataDirectory = Path.Combine(_rootDirectory, "App_Data");
        var config = new ConfigurationBuilder().AddInMemoryCollection(configuration ?? new Dictionary<string, string>()).Build();
        _root = new ServiceCollection()
            .AddSingleton<IConfiguration>(config)
            .AddLogging()
            .AddNopStandIn(config, DataDirectory, typeof(LexwareOfficePlugin).Assembly)
            .BuildServiceProvider();
        _root.UseNopStandIn();
        Scope = _root.CreateScope();
    }

    /// <summary>
    /// Create the shop: host tables, required data, then the plug-in installed as nopCommerce installs it
    /// </summary>
    public static async Task<TestShop> CreateAsync(IDictionary<string, string> configuration = null)
    {
        var shop = new TestShop(configuration);
        await shop.Get<InstallationService>().InstallRequiredDataAsync();
        await shop.Get<IPluginService>().InstallPluginAsync(PluginLog.SystemName);
        return shop;
    }

    public T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>
    /// A new scope, as a new request gets
    /// </summary>
    public IServiceScope NewScope() => _root.CreateScope();

    public async ValueTask DisposeAsync()
    {
        Scope.Dispose();
        await _root.DisposeAsync();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(_rootDirectory, true); } catch (IOException) { }
    }
}

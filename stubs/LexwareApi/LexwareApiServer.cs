// Stand-in for the Lexware Office public REST API: builds and starts the in-memory server (from Program.cs or in-process from tests).

using System.Diagnostics;

namespace LexwareApi;

/// <summary>
/// Builds and starts the stand-in server
/// </summary>
public static class LexwareApiServer
{
    #region Constants

    /// <summary>
    /// The address used when no --urls is given
    /// </summary>
    public const string DefaultUrl = "http://127.0.0.1:5081";

    #endregion

    #region Methods

    /// <summary>
    /// Builds the server from command-line arguments and optional settings (keys as in StandInOptions: ApiKey, TaxType ...)
    /// </summary>
    public static WebApplication Build(string[] args, IDictionary<string, string> settings = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (settings != null)
            builder.Configuration.AddInMemoryCollection(settings);

        //listen on this machine only unless --urls says otherwise
        if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
            builder.WebHost.UseUrls(DefaultUrl);

        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

        var options = StandInOptions.Read(builder.Configuration);
        builder.Services.AddSingleton(options);
        builder.Services.AddSingleton<LexwareStore>();

        var app = builder.Build();
        var logger = app.Logger;

        //one line per call, for humans
        app.Use(async (context, next) =>
        {
            var stopwatch = Stopwatch.StartNew();
            await next(context);
            logger.LogInformation("{Method} {Path}{Query} -> {Status} ({Elapsed} ms)", context.Request.Method, context.Request.Path,
                context.Request.QueryString, context.Response.StatusCode, stopwatch.ElapsedMilliseconds);
        });

        app.Use(LexwareEndpoints.CheckApiKeyAsync);

        LexwareEndpoints.Map(app);

        app.Lifetime.ApplicationStarted.Register(() =>
            logger.LogInformation("Lexware Office API stand-in on {Urls} for {Company} (organization {OrganizationId}, tax type {TaxType}); state: /_standin/state",
                string.Join(", ", app.Urls), options.CompanyName, options.OrganizationId, options.TaxType));

        return app;
    }

    /// <summary>
    /// Starts the server in-process on the given URL (port 0: a free port; app.Urls then names the bound address)
    /// </summary>
    public static async Task<WebApplication> StartAsync(string url, IDictionary<string, string> options = null)
    {
        var app = Build(new[] { "--urls", url }, options);
        await app.StartAsync();

        return app;
    }

    #endregion
}

// Stand-in for the Lexware Office public REST API: starts the in-memory server
// (dotnet run --project stubs/LexwareApi -- --urls http://127.0.0.1:5081 --ApiKey <key>).

using System.Diagnostics;
using LexwareApi;

var builder = WebApplication.CreateBuilder(args);

//listen on this machine only unless --urls says otherwise
if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5081");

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

app.Run();

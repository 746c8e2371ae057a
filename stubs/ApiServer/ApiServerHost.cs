// Stand-in for the auction site's API (which cannot be had): builds and starts the server.
// Tests start it in-process:
//     var app = ApiServerHost.Start("http://127.0.0.1:0");   // any free port
//     string root = ApiServerHost.Address(app);              // e.g. http://127.0.0.1:41234
//     Store store = ApiServerHost.StoreOf(app);              // lock (store.Sync) to read or change it
//     ... app.StopAsync() / app.DisposeAsync() when done.
// The app's settings point at it as CommonAPI = root + ApiPrefix ("/api", no trailing slash)
// and AuctionCityFilterUrl = root + CityFilterPath.
// Endpoints live in files named Endpoints.<Area>.cs, each adding a method
//     public static void MapXxx(IEndpointRouteBuilder app, Store store)
// to the partial class ApiEndpoints; every such method is found and called here, so a new area
// needs only its own file.
using System.Reflection;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace caldaZo.ApiServer;

public static class ApiServerHost
{
    /// <summary>Path under which the app's CommonAPI endpoints (resources/Endpoints.resx) are served.</summary>
    public const string ApiPrefix = "/api";

    /// <summary>Path of the city filter (AppSettings.AppEndpoints.AuctionCityFilterUrl is a full URL).</summary>
    public const string CityFilterPath = "/cityfilter";

    public const string DefaultUrl = "http://127.0.0.1:5088";

    /// <summary>
    /// Builds and starts the server; returns once it listens. url: e.g. "http://127.0.0.1:0" for a
    /// free port; when null, --urls from args, else ApiServer:Url from appsettings.json, else
    /// DefaultUrl. dataFile: the seed data; when null, ApiServer/data.json in the output folder.
    /// </summary>
    public static WebApplication Start(string url = null, string dataFile = null, string[] args = null)
    {
        var contentRoot = Path.Combine(AppContext.BaseDirectory, "ApiServer");
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args ?? System.Array.Empty<string>(),
            ContentRootPath = Directory.Exists(contentRoot) ? contentRoot : AppContext.BaseDirectory,
        });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);

        var store = Store.Load(dataFile ?? Path.Combine(builder.Environment.ContentRootPath, "data.json"));
        builder.Services.AddSingleton(store);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);

        var app = builder.Build();
        url ??= app.Configuration["urls"] ?? app.Configuration["ApiServer:Url"] ?? DefaultUrl;
        app.Urls.Clear();
        app.Urls.Add(url);

        // "…/api" + "/sessions" or "…/api/" + "/sessions": both reach the same route.
        app.Use((ctx, next) =>
        {
            var path = ctx.Request.Path.Value;
            if (path != null && path.Contains("//"))
            {
                while (path.Contains("//")) path = path.Replace("//", "/");
                ctx.Request.Path = path;
            }
            return next(ctx);
        });
        app.UseRouting();

        foreach (var map in typeof(ApiEndpoints).GetMethods(BindingFlags.Public | BindingFlags.Static)
                     .Where(m => m.Name.StartsWith("Map") && m.GetParameters().Select(p => p.ParameterType)
                         .SequenceEqual(new[] { typeof(IEndpointRouteBuilder), typeof(Store) }))
                     .OrderBy(m => m.Name))
            map.Invoke(null, new object[] { app, store });

        app.Start();
        lock (store.Sync) store.MediaRoot = Address(app) + "/media";
        return app;
    }

    /// <summary>The address the server listens on, with the real port (e.g. http://127.0.0.1:41234).</summary>
    public static string Address(WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');

    public static Store StoreOf(WebApplication app) => app.Services.GetRequiredService<Store>();
}

/// <summary>The endpoints, one file per area (Endpoints.*.cs); see ApiServerHost.</summary>
public static partial class ApiEndpoints
{
    /// <summary>The group of routes under ApiPrefix.</summary>
    public static RouteGroupBuilder Api(IEndpointRouteBuilder app) => app.MapGroup(ApiServerHost.ApiPrefix);
}

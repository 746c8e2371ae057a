// Stand-in for the auction site's API (which cannot be had): the version check.
// Config_VersionCheck  GET /api/config/version/{version}
//   -> { UpComming, StartTime, Message }
// Api.CheckVersion reads the body as MaintenanceMode (UpComming, StartTime, Message) and takes
// any non-success status as "version not supported": a version older than
// Store.Version.MinimumVersion (or not a version at all) gets 426 Upgrade Required, same body.
using System.Text.Json.Nodes;

namespace caldaZo.ApiServer;

public static partial class ApiEndpoints
{
    public static void MapConfig(IEndpointRouteBuilder app, Store store)
    {
        var api = Api(app);

        api.MapGet("/config/version/{version}", (string version) =>
        {
            lock (store.Sync)
            {
                var v = store.Version;
                var appVersion = ParseVersion(version);
                var min = ParseVersion(v.MinimumVersion);
                bool supported = appVersion != null && (min == null || appVersion >= min);
                return Views.Json(new JsonObject
                {
                    ["UpComming"] = v.Maintenance.UpComming,
                    ["StartTime"] = v.Maintenance.StartTime,
                    ["Message"] = v.Maintenance.Message,
                }, supported ? 200 : 426);
            }
        });
    }

    /// <summary>"1.2" or "1.2.3.4" (a "-suffix" or "+build" is ignored) as a Version; null if not one.</summary>
    static Version ParseVersion(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        s = s.Trim().TrimStart('v', 'V').Split('-', '+')[0];
        var parts = s.Split('.');
        if (parts.Length == 1) s += ".0";
        return System.Version.TryParse(s, out var v) ? v : null;
    }
}

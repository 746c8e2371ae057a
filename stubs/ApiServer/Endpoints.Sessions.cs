// Stand-in for the auction site's API (which cannot be had): auction sessions.
// Session_GetList     GET /api/sessions   args p, ps, ic (upcoming/past), ae, ca, lo, at, ci
//   -> { sessions: [AuctionSessionPublicMinimal], availableSessionsCount }
// Session_GetFilters  GET /api/sessions/filters   args ic, ci (the city picked)
//   -> { AuctioneerResults, CategoryResults, CountryLocationResults, CurrencyResults, SessionTypeResults }
// city filter         GET /cityfilter  -> { CustomSessionFilters: [{ DisplayText, CountryLocationID, CityName }] }
// Sessions_GetDetails GET /api/sessions/{sessionID} -> AuctionSessionPublicMinimal (404 if none)
using System.Text.Json.Nodes;

namespace caldaZo.ApiServer;

public static partial class ApiEndpoints
{
    public static void MapSessions(IEndpointRouteBuilder app, Store store)
    {
        var api = Api(app);

        api.MapGet("/sessions", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var user = store.UserFrom(ctx);
                bool current = a.Bool("ic") ?? true;
                int? auctioneer = a.Id("ae"), category = a.Id("ca"), country = a.Id("lo"), type = a.Id("at");
                string city = a.Str("ci");

                var matches = store.Sessions.Where(s => store.IsConcluded(s) != current)
                    .Where(s => auctioneer == null || store.AuctionOf(s).AuctioneerID == auctioneer)
                    .Where(s => category == null || s.CategoryID == category || store.Category(s.CategoryID)?.ParentCategoryID == category)
                    .Where(s => country == null || s.CountryLocationID == country)
                    .Where(s => type == null || s.TypeID == type)
                    .Where(s => city == null || string.Equals(s.City, city.Trim(), StringComparison.OrdinalIgnoreCase));
                var ordered = (current ? matches.OrderBy(s => s.StartUtc) : matches.OrderByDescending(s => s.StartUtc))
                              .ThenBy(s => s.SessionID).ToList();

                int page = a.Page("p"), perPage = a.PerPage("ps", 10);
                return Views.Json(new JsonObject
                {
                    ["sessions"] = new JsonArray(ordered.Skip((page - 1) * perPage).Take(perPage)
                                                        .Select(s => (JsonNode)Views.SessionMinimal(store, s, user)).ToArray()),
                    ["availableSessionsCount"] = ordered.Count,
                });
            }
        });

        api.MapGet("/sessions/filters", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                bool current = a.Bool("ic") ?? true;
                string city = a.Str("ci");
                var sessions = store.Sessions.Where(s => store.IsConcluded(s) != current)
                    .Where(s => city == null || string.Equals(s.City, city.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
                return Views.Json(new JsonObject
                {
                    ["AuctioneerResults"] = Views.Facets(sessions.Select(s => store.AuctioneerOf(s)).Select(x => (x.AuctioneerID, x.Name))),
                    ["CategoryResults"] = Views.Facets(sessions.Select(s => store.Category(s.CategoryID)).Where(c => c != null).Select(c => (c.CategoryID, c.Name))),
                    ["CountryLocationResults"] = Views.Facets(sessions.Select(s => store.Location(s.CountryLocationID)).Where(l => l != null).Select(l => (l.LocationID, l.Name))),
                    ["CurrencyResults"] = new JsonArray(sessions.GroupBy(s => store.AuctionOf(s).CurrencyCode).OrderBy(g => g.Key)
                        .Select(g => (JsonNode)new JsonObject { ["Value"] = g.Key, ["Name"] = g.Key, ["Count"] = g.Count() }).ToArray()),
                    ["SessionTypeResults"] = Views.Facets(sessions.Select(s => store.SessionType(s.TypeID)).Where(t => t != null).Select(t => (t.ID, t.Name))),
                });
            }
        });

        app.MapGet(ApiServerHost.CityFilterPath, () =>
        {
            lock (store.Sync)
            {
                var cities = store.Sessions.Where(s => !string.IsNullOrWhiteSpace(s.City))
                    .GroupBy(s => (City: s.City.Trim(), s.CountryLocationID, s.ProvinceLocationID))
                    .Select(g => g.Key)
                    .OrderBy(c => c.City);
                return Views.Json(new JsonObject
                {
                    ["CustomSessionFilters"] = new JsonArray(cities.Select(c => (JsonNode)new JsonObject
                    {
                        ["DisplayText"] = c.City + (store.Location(c.ProvinceLocationID) is { } p ? ", " + p.Code : ""),
                        ["CountryLocationID"] = c.CountryLocationID ?? 0,
                        ["CityName"] = c.City,
                    }).ToArray()),
                });
            }
        });

        api.MapGet("/sessions/{sessionID:int}", (HttpContext ctx, int sessionID) =>
        {
            lock (store.Sync)
            {
                var s = store.Session(sessionID);
                return s == null ? Views.NotFound("Session") : Views.Json(Views.SessionMinimal(store, s, store.UserFrom(ctx)));
            }
        });
    }
}

// Stand-in for the auction site's API (which cannot be had): countries and their states/provinces.
// Locations GET /api/locations -> { locations: [{ LocationID, ParentLocationID, Name, Code, DisplayOrder }] }
// Countries have ParentLocationID 0; a state's ParentLocationID is its country's LocationID.
using System.Text.Json.Nodes;

namespace caldaZo.ApiServer;

public static partial class ApiEndpoints
{
    public static void MapLocations(IEndpointRouteBuilder app, Store store)
    {
        Api(app).MapGet("/locations", () =>
        {
            lock (store.Sync)
            {
                return Views.Json(new JsonObject
                {
                    ["locations"] = new JsonArray(store.Locations.OrderBy(l => l.ParentLocationID).ThenBy(l => l.DisplayOrder).ThenBy(l => l.Name)
                        .Select(l => (JsonNode)new JsonObject
                        {
                            ["LocationID"] = l.LocationID,
                            ["ParentLocationID"] = l.ParentLocationID,
                            ["Name"] = l.Name,
                            ["Code"] = l.Code,
                            ["DisplayOrder"] = l.DisplayOrder,
                        }).ToArray()),
                });
            }
        });
    }
}

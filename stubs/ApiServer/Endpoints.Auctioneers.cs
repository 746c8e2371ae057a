// Stand-in for the auction site's API (which cannot be had): auctioneers and auction terms.
// Auctioneer_GetDetails GET /api/auctioneers/{auctioneerID} -> AuctioneerPublic (404 if none)
// Auctions_Policy       GET /api/auctions/{auctionID}/policy -> { auctionTitle, auctioneerName, auctionTerms } (404 if none)
using System.Text.Json.Nodes;

namespace caldaZo.ApiServer;

public static partial class ApiEndpoints
{
    public static void MapAuctioneers(IEndpointRouteBuilder app, Store store)
    {
        var api = Api(app);

        api.MapGet("/auctioneers/{auctioneerID:int}", (int auctioneerID) =>
        {
            lock (store.Sync)
            {
                var a = store.Auctioneer(auctioneerID);
                return a == null ? Views.NotFound("Auctioneer") : Views.Json(Views.AuctioneerPublic(store, a));
            }
        });

        api.MapGet("/auctions/{auctionID:int}/policy", (int auctionID) =>
        {
            lock (store.Sync)
            {
                var auction = store.Auction(auctionID);
                if (auction == null) return Views.NotFound("Auction");
                return Views.Json(new JsonObject
                {
                    ["auctionTitle"] = auction.Title,
                    ["auctioneerName"] = store.Auctioneer(auction.AuctioneerID)?.Name,
                    ["auctionTerms"] = auction.Terms,
                });
            }
        });
    }
}

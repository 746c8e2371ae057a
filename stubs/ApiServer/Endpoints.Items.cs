// Stand-in for the auction site's API (which cannot be had): a session's items and item pages.
// Auctions_GetSessionItemList GET /api/auctions/{auctionID}/items   args sessionId, p, ps, so
//   -> SessionDetails { auction: AuctionPublic, items: [ItemListerPublic], availableItemsCount,
//      totalItems, PreAuctionPeriod, PreAuctionPeriodHidesItems, NextPrevData: { CompactItems } }
//      (the app works out isNowBeforePreAuctionPeriod and PreAuctionPeriodDate itself)
// Items_FindByLot      GET /api/items/findbylot   args aus (session), ps, lot, so
//   -> { ItemID, PageNumber }; an unknown lot answers ItemID 0 ("Not Found" in the app)
// Items_Refresh        GET /api/items/refresh?ids=1&ids=2 -> [ItemListerPublic]
// Items_GetPageDetails GET /api/items/{itemID}/page   -> { details: ItemPagePublic, bidder: BidderPublic or null }
using System.Text.Json.Nodes;

namespace caldaZo.ApiServer;

public static partial class ApiEndpoints
{
    /// <summary>The items of a session the list shows, in the given order (none while hidden before pre-auction).</summary>
    static List<Item> VisibleItems(Store store, Session s, ItemSort sort) =>
        store.ItemsHidden(s) ? new List<Item>() : Sorting.Sort(store, store.ItemsOf(s), sort);

    public static void MapItems(IEndpointRouteBuilder app, Store store)
    {
        var api = Api(app);

        api.MapGet("/auctions/{auctionID:int}/items", async (HttpContext ctx, int auctionID) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var auction = store.Auction(auctionID);
                if (auction == null) return Views.NotFound("Auction");
                var sessionID = a.Id("sessionId");
                var s = sessionID.HasValue
                    ? store.Sessions.FirstOrDefault(x => x.SessionID == sessionID && x.AuctionID == auctionID)
                    : store.Sessions.Where(x => x.AuctionID == auctionID).OrderBy(x => store.IsConcluded(x)).ThenBy(x => x.StartUtc).FirstOrDefault();
                if (s == null) return Views.NotFound("Session");

                var user = store.UserFrom(ctx);
                var items = VisibleItems(store, s, Sorting.ForItemList(a.Str("so")));
                int page = a.Page("p"), perPage = a.PerPage("ps", 25);
                return Views.Json(new JsonObject
                {
                    ["auction"] = Views.AuctionPublic(store, s, user),
                    ["items"] = new JsonArray(items.Skip((page - 1) * perPage).Take(perPage)
                                                   .Select(i => (JsonNode)Views.ItemLister(store, i, user)).ToArray()),
                    ["availableItemsCount"] = items.Count,
                    ["totalItems"] = store.ItemsOf(s).Count(),
                    ["PreAuctionPeriod"] = s.PreAuctionPeriod,
                    ["PreAuctionPeriodHidesItems"] = s.PreAuctionPeriodHidesItems,
                    ["NextPrevData"] = Views.CompactItems(items),
                });
            }
        });

        api.MapGet("/items/findbylot", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var s = store.Session(a.Int("aus") ?? 0);
                var lot = (a.Str("lot") ?? "").Trim();
                var notFound = new JsonObject { ["ItemID"] = 0, ["PageNumber"] = 0 };
                if (s == null || lot.Length == 0) return Views.Json(notFound);

                var items = VisibleItems(store, s, Sorting.ForItemList(a.Str("so")));
                int index = items.FindIndex(i => string.Equals(i.LotText, lot, StringComparison.OrdinalIgnoreCase));
                if (index < 0 && int.TryParse(lot, out var number)) index = items.FindIndex(i => i.Lot == number);
                if (index < 0) return Views.Json(notFound);

                int perPage = a.PerPage("ps", 25);
                return Views.Json(new JsonObject { ["ItemID"] = items[index].ItemID, ["PageNumber"] = index / perPage + 1 });
            }
        });

        api.MapGet("/items/refresh", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var user = store.UserFrom(ctx);
                var ids = a.All("ids").SelectMany(v => v.Split(',', '&')).Select(v => int.TryParse(v.Replace("ids=", ""), out var id) ? id : 0);
                return Views.Json(new JsonArray(ids.Distinct().Select(store.Item).Where(i => i != null)
                                                   .Select(i => (JsonNode)Views.ItemLister(store, i, user)).ToArray()));
            }
        });

        api.MapGet("/items/{itemID:int}/page", (HttpContext ctx, int itemID) =>
        {
            lock (store.Sync)
            {
                var i = store.Item(itemID);
                if (i == null) return Views.NotFound("Item");
                var user = store.UserFrom(ctx);
                return Views.Json(new JsonObject
                {
                    ["details"] = Views.ItemPage(store, i, user, ctx.Request.Scheme + "://" + ctx.Request.Host),
                    ["bidder"] = Views.BidderPublic(store, user, store.SessionOf(i).AuctionID),
                });
            }
        });
    }
}

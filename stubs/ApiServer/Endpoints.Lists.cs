// Stand-in for the auction site's API (which cannot be had): the signed-in user's lists. Each
// answers 401 when no one is signed in, 404 for an unknown item.
// Bookmarks_AddDelete  POST / DELETE /api/bookmarks/{itemID}   -> 200
// Bookmarks_GetDetailedList GET /api/bookmarks/detailed   args page, perPage, current (True: lots still
//   open, soonest closing first; False: closed lots, last closed first)
//   -> { bookmarkedItems: [ItemListerPublic], availableItemsCount }
// Subscriptions_AddDeleteItemNotification PUT / DELETE /api/subscriptions/items/{itemID} -> 200
// Subscriptions_GetItemNotifications GET /api/subscriptions/items   args page, perPage
//   -> { Items: [ItemListerPublic] (open lots first, by closing time), PaginationCount }
// Auctions_Mine GET /api/auctions/mine   args page, perPage, current (sessions not concluded, or concluded)
//   -> { AuctionsList: [AuctionSessionPublicMinimal] (the sessions of the auctions the user is a
//        bidder in, with BidderID), PaginationCount }
// Items_MyItems GET /api/items/mine   args sessionID, bidderID, filterMode (WINNING, LOSING, WON, LOST), page, perPage
//   -> { items: [ItemListerPublic], availableItemsCount }: the session's items the user bid on in
//   that standing (Store.MyItemMode); 404 when bidderID is not the user's bidder in that session's auction
using System.Text.Json.Nodes;

namespace caldaZo.ApiServer;

public static partial class ApiEndpoints
{
    static IResult UserItemPage(IEnumerable<Item> items, Store store, User user, Args a, string listName, string countName)
    {
        var list = items.ToList();
        int page = a.Page("page"), perPage = a.PerPage("perPage", 50);
        return Views.Json(new JsonObject
        {
            [listName] = new JsonArray(list.Skip((page - 1) * perPage).Take(perPage).Select(i => (JsonNode)Views.ItemLister(store, i, user)).ToArray()),
            [countName] = list.Count,
        });
    }

    /// <summary>Adds or removes the signed-in user's entry for an item in one of the store's lists.</summary>
    static void AddUserItemRoute(RouteGroupBuilder api, Store store, string route, Func<Store, List<UserItem>> list, string addMethod)
    {
        api.MapMethods(route, new[] { addMethod, "DELETE" }, (HttpContext ctx, int itemID) =>
        {
            lock (store.Sync)
            {
                var user = store.UserFrom(ctx);
                if (user == null) return Results.Unauthorized();
                var item = store.Item(itemID);
                if (item == null) return Views.NotFound("Item");
                Store.Toggle(list(store), user, item, ctx.Request.Method != "DELETE");
                return Results.Ok();
            }
        });
    }

    public static void MapLists(IEndpointRouteBuilder app, Store store)
    {
        var api = Api(app);

        AddUserItemRoute(api, store, "/bookmarks/{itemID:int}", s => s.Bookmarks, "POST");
        AddUserItemRoute(api, store, "/subscriptions/items/{itemID:int}", s => s.ItemNotifications, "PUT");

        api.MapGet("/bookmarks/detailed", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var user = store.UserFrom(ctx);
                if (user == null) return Results.Unauthorized();
                bool current = a.Bool("current") ?? true;
                var items = store.Bookmarks.Where(b => b.RegistrantID == user.RegistrantID).Select(b => store.Item(b.ItemID))
                                 .Where(i => i != null && store.IsOpen(i) == current);
                items = current ? items.OrderBy(store.ClosingUtc).ThenBy(i => i.ItemID) : items.OrderByDescending(store.ClosingUtc).ThenBy(i => i.ItemID);
                return UserItemPage(items, store, user, a, "bookmarkedItems", "availableItemsCount");
            }
        });

        api.MapGet("/subscriptions/items", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var user = store.UserFrom(ctx);
                if (user == null) return Results.Unauthorized();
                var items = store.ItemNotifications.Where(n => n.RegistrantID == user.RegistrantID).Select(n => store.Item(n.ItemID))
                                 .Where(i => i != null).OrderBy(i => !store.IsOpen(i)).ThenBy(store.ClosingUtc).ThenBy(i => i.ItemID);
                return UserItemPage(items, store, user, a, "Items", "PaginationCount");
            }
        });

        api.MapGet("/auctions/mine", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var user = store.UserFrom(ctx);
                if (user == null) return Results.Unauthorized();
                bool current = a.Bool("current") ?? true;
                var sessions = store.Sessions.Where(s => store.BidderOf(user, s.AuctionID) != null && store.IsConcluded(s) != current);
                var ordered = (current ? sessions.OrderBy(s => s.StartUtc) : sessions.OrderByDescending(s => s.StartUtc)).ThenBy(s => s.SessionID).ToList();
                int page = a.Page("page"), perPage = a.PerPage("perPage", 10);
                return Views.Json(new JsonObject
                {
                    ["AuctionsList"] = new JsonArray(ordered.Skip((page - 1) * perPage).Take(perPage).Select(s => (JsonNode)Views.SessionMinimal(store, s, user)).ToArray()),
                    ["PaginationCount"] = ordered.Count,
                });
            }
        });

        api.MapGet("/items/mine", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var user = store.UserFrom(ctx);
                if (user == null) return Results.Unauthorized();
                var session = store.Session(a.Int("sessionID") ?? 0);
                if (session == null) return Views.NotFound("Session");
                var bidder = store.BidderOf(user, session.AuctionID);
                if (bidder == null || bidder.BidderID != a.Int("bidderID")) return Views.NotFound("Bidder");
                var mode = (a.Str("filterMode") ?? "").ToUpperInvariant();
                var items = Sorting.Sort(store, store.ItemsOf(session).Where(i => store.MyItemMode(user, i) == mode), ItemSort.LotAsc);
                return UserItemPage(items, store, user, a, "items", "availableItemsCount");
            }
        });
    }
}

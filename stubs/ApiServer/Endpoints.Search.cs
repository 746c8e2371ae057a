// Stand-in for the auction site's API (which cannot be had): item search.
// CloudSearch_Items   GET /api/search/items
//   args q (text), sf ("0|1": 0 title or description, 1 title, 2 description, 3 lot number),
//   ex (exact phrase), ic (true: open lots, false: closed lots; absent: both), ca (category),
//   lo_c (country), at (session type), ae (auctioneer), asi (one session), p, ps, so
//   -> { items: [ItemListerPublic], totalItems }
//   so is SearchPage's code (13 relevance, 14/15 newest/oldest, 7/8 bid, 16/17 ending, 1/2 lot)
//   or, with asi (search inside a session's list), the item list's ItemsListSortOrder.
// CloudSearch_Filters GET /api/search/filters   same args, no paging
//   -> { CategoryResults, CountryLocationResults, YearResults, SessionTypeResults, AuctioneerResults }
//   each [{ Value, Name, Count }], counted over the matches of every other filter.
// Items of a session hidden before its pre-auction period are never found.
using System.Text.Json.Nodes;

namespace caldaZo.ApiServer;

public static partial class ApiEndpoints
{
    enum Facet { None, Category, Country, SessionType, Auctioneer }

    sealed class Search
    {
        public string[] Terms = System.Array.Empty<string>();
        public string Phrase;
        public bool Exact;
        public int Field;
        public bool? Current;
        public int? Category, Country, SessionType, Auctioneer, Session;

        public static Search From(Args a)
        {
            var q = (a.Str("q") ?? "").Trim();
            var sf = a.Str("sf") ?? "0";
            int.TryParse(sf.Split('|')[0], out var field);
            return new Search
            {
                Phrase = q.ToLowerInvariant(),
                Terms = q.ToLowerInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries),
                Exact = a.Bool("ex") ?? false,
                Field = field,
                Current = a.Bool("ic"),
                Category = a.Id("ca"),
                Country = a.Id("lo_c"),
                SessionType = a.Id("at"),
                Auctioneer = a.Id("ae"),
                Session = a.Id("asi"),
            };
        }

        /// <summary>How well the item's text matches (title hits count double); 0 = no match. No query matches everything with 1.</summary>
        public int Score(Item i)
        {
            if (Terms.Length == 0) return 1;
            if (Field == 3)
                return string.Equals(i.LotText, Phrase, StringComparison.OrdinalIgnoreCase) || i.Lot.ToString() == Phrase ? 1 : 0;
            string title = Field == 2 ? "" : (i.Title ?? "").ToLowerInvariant();
            string desc = Field == 1 ? "" : (i.Description ?? "").ToLowerInvariant();
            if (Exact)
                return (title.Contains(Phrase) ? 2 : 0) + (desc.Contains(Phrase) ? 1 : 0);
            return Terms.Sum(t => (title.Contains(t) ? 2 : 0) + (desc.Contains(t) ? 1 : 0));
        }

        public IEnumerable<(Item Item, int Score)> Run(Store store, Facet skip = Facet.None)
        {
            foreach (var i in store.Items)
            {
                var s = store.SessionOf(i);
                if (store.ItemsHidden(s)) continue;
                if (Session != null && s.SessionID != Session) continue;
                if (Current != null && store.IsOpen(i) != Current) continue;
                if (skip != Facet.Category && Category != null && i.CategoryID != Category && store.Category(i.CategoryID)?.ParentCategoryID != Category) continue;
                if (skip != Facet.Country && Country != null && s.CountryLocationID != Country) continue;
                if (skip != Facet.SessionType && SessionType != null && s.TypeID != SessionType) continue;
                if (skip != Facet.Auctioneer && Auctioneer != null && store.AuctionOf(s).AuctioneerID != Auctioneer) continue;
                var score = Score(i);
                if (score > 0) yield return (i, score);
            }
        }
    }

    public static void MapSearch(IEndpointRouteBuilder app, Store store)
    {
        var api = Api(app);

        api.MapGet("/search/items", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var user = store.UserFrom(ctx);
                var search = Search.From(a);
                var found = search.Run(store).ToList();
                var scores = found.ToDictionary(f => f.Item.ItemID, f => f.Score);
                var sort = search.Session != null ? Sorting.ForItemList(a.Str("so")) : Sorting.ForSearch(a.Str("so"));
                var ordered = Sorting.Sort(store, found.Select(f => f.Item), sort, i => scores[i.ItemID]);
                int page = a.Page("p"), perPage = a.PerPage("ps", 20);
                return Views.Json(new JsonObject
                {
                    ["items"] = new JsonArray(ordered.Skip((page - 1) * perPage).Take(perPage)
                                                     .Select(i => (JsonNode)Views.ItemLister(store, i, user)).ToArray()),
                    ["totalItems"] = ordered.Count,
                });
            }
        });

        api.MapGet("/search/filters", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var search = Search.From(a);
                List<Item> Over(Facet skip) => search.Run(store, skip).Select(f => f.Item).ToList();
                return Views.Json(new JsonObject
                {
                    ["CategoryResults"] = Views.Facets(Over(Facet.Category).Select(i => store.Category(i.CategoryID)).Where(c => c != null).Select(c => (c.CategoryID, c.Name))),
                    ["CountryLocationResults"] = Views.Facets(Over(Facet.Country).Select(i => store.Location(store.SessionOf(i).CountryLocationID)).Where(l => l != null).Select(l => (l.LocationID, l.Name))),
                    ["YearResults"] = Views.Facets(Over(Facet.None).Select(i => store.SessionOf(i).StartUtc.Year).Select(y => (y, y.ToString()))),
                    ["SessionTypeResults"] = Views.Facets(Over(Facet.SessionType).Select(i => store.SessionType(store.SessionOf(i).TypeID)).Where(t => t != null).Select(t => (t.ID, t.Name))),
                    ["AuctioneerResults"] = Views.Facets(Over(Facet.Auctioneer).Select(i => store.AuctioneerOf(store.SessionOf(i))).Select(x => (x.AuctioneerID, x.Name))),
                });
            }
        });
    }
}

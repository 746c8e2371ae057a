// Stand-in for the auction site's API (which cannot be had): item sort orders.
// Two numberings reach the server: the session item list's (Item.ItemsListSortOrder, sent as
// its number or name by the item list, find-by-lot and in-session search) and SearchPage's own
// codes for the site-wide search. Both map onto ItemSort here.
namespace caldaZo.ApiServer;

public enum ItemSort
{
    LotAsc, LotDesc, StartPriceAsc, StartPriceDesc, EstimateAsc, EstimateDesc,
    BidAsc, BidDesc, EndingAsc, EndingDesc, OpenFirstByTimeLeft, Relevance, NewestFirst, OldestFirst
}

public static class Sorting
{
    /// <summary>
    /// Item list numbering: 1/2 lot, 3/4 start price, 5/6 estimate, 7/8 bid amount, 13/14 ending
    /// time (ascending/descending). 13 is also TimeLeftOpenFirst: open lots first, soonest to
    /// close at the top, then the closed ones in the order they closed. Missing, 0 or -1 (no
    /// choice saved) sort by lot; any other unknown value is taken as 13.
    /// </summary>
    public static ItemSort ForItemList(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return ItemSort.LotAsc;
        if (int.TryParse(raw, out var n))
        {
            switch (n)
            {
                case 1: return ItemSort.LotAsc;
                case 2: return ItemSort.LotDesc;
                case 3: return ItemSort.StartPriceAsc;
                case 4: return ItemSort.StartPriceDesc;
                case 5: return ItemSort.EstimateAsc;
                case 6: return ItemSort.EstimateDesc;
                case 7: return ItemSort.BidAsc;
                case 8: return ItemSort.BidDesc;
                case 13: return ItemSort.OpenFirstByTimeLeft;
                case 14: return ItemSort.EndingDesc;
            }
            return n <= 0 ? ItemSort.LotAsc : ItemSort.OpenFirstByTimeLeft;
        }
        switch (raw.Trim().ToLowerInvariant())
        {
            case "lotasc": case "lotascending": return ItemSort.LotAsc;
            case "lotdesc": case "lotdescending": return ItemSort.LotDesc;
            case "startpriceasc": case "startpriceascending": return ItemSort.StartPriceAsc;
            case "startpricedesc": case "startpricedescending": return ItemSort.StartPriceDesc;
            case "estimatesasc": case "estimatedpriceascending": return ItemSort.EstimateAsc;
            case "estimatesdesc": case "estimatedpricedescending": return ItemSort.EstimateDesc;
            case "bidamountasc": case "bidamountascending": return ItemSort.BidAsc;
            case "bidamountdesc": case "bidamountdescending": return ItemSort.BidDesc;
            case "endingtimeasc": case "timeendingascending": case "timeleftopenfirst": return ItemSort.OpenFirstByTimeLeft;
            case "endingtimedesc": case "timeendingdescending": return ItemSort.EndingDesc;
            default: return ItemSort.OpenFirstByTimeLeft;
        }
    }

    /// <summary>
    /// SearchPage codes: 14 newest first, 15 oldest first, 13 relevance, 7/8 bid, 16/17 ending
    /// sooner/later, 1/2 lot. Anything else: relevance.
    /// </summary>
    public static ItemSort ForSearch(string raw)
    {
        int.TryParse(raw, out var n);
        switch (n)
        {
            case 1: return ItemSort.LotAsc;
            case 2: return ItemSort.LotDesc;
            case 7: return ItemSort.BidAsc;
            case 8: return ItemSort.BidDesc;
            case 14: return ItemSort.NewestFirst;
            case 15: return ItemSort.OldestFirst;
            case 16: return ItemSort.EndingAsc;
            case 17: return ItemSort.EndingDesc;
            default: return ItemSort.Relevance;
        }
    }

    /// <summary>Sorts items; ties (and relevance ties) fall back to session date, then lot order.</summary>
    public static List<Item> Sort(Store store, IEnumerable<Item> items, ItemSort sort, Func<Item, int> relevance = null)
    {
        var list = items.ToList();
        decimal Bid(Item i) => store.StandingOf(i).Amount ?? 0m;
        decimal Est(Item i) => i.LowEstimate ?? i.HighEstimate ?? 0m;
        DateTime SessionStart(Item i) => store.SessionOf(i).StartUtc;
        IOrderedEnumerable<Item> ordered;
        switch (sort)
        {
            case ItemSort.LotDesc:
                ordered = list.OrderByDescending(SessionStart).ThenByDescending(i => i.Lot).ThenByDescending(i => i.ALot);
                return ordered.ToList();
            case ItemSort.StartPriceAsc: ordered = list.OrderBy(i => i.StartPrice); break;
            case ItemSort.StartPriceDesc: ordered = list.OrderByDescending(i => i.StartPrice); break;
            case ItemSort.EstimateAsc: ordered = list.OrderBy(Est); break;
            case ItemSort.EstimateDesc: ordered = list.OrderByDescending(Est); break;
            case ItemSort.BidAsc: ordered = list.OrderBy(Bid); break;
            case ItemSort.BidDesc: ordered = list.OrderByDescending(Bid); break;
            case ItemSort.EndingAsc: ordered = list.OrderBy(store.ClosingUtc); break;
            case ItemSort.EndingDesc: ordered = list.OrderByDescending(store.ClosingUtc); break;
            case ItemSort.OpenFirstByTimeLeft:
                ordered = list.OrderBy(i => store.IsOpen(i) ? 0 : 1).ThenBy(store.ClosingUtc);
                break;
            case ItemSort.Relevance:
                ordered = list.OrderByDescending(i => relevance?.Invoke(i) ?? 0).ThenByDescending(SessionStart);
                break;
            case ItemSort.NewestFirst: ordered = list.OrderByDescending(SessionStart); break;
            case ItemSort.OldestFirst: ordered = list.OrderBy(SessionStart); break;
            default: ordered = list.OrderBy(SessionStart); break;
        }
        return ordered.ThenBy(SessionStart).ThenBy(i => i.SessionID).ThenBy(i => i.Lot).ThenBy(i => i.ALot).ToList();
    }
}

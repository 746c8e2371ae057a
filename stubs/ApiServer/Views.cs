// Stand-in for the auction site's API (which cannot be had): the JSON shapes the app reads,
// built from the store with the exact property names of the app's models
// (AuctionSessionPublicMinimal, AuctionPublic, ItemListerPublic, ItemPagePublic, BidderPublic,
// AuctioneerPublic, SessionDetails.CompactItemList). Enum values (BiddingState,
// ApprovalStatus) are sent by name. Callers hold store.Sync.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace caldaZo.ApiServer;

public static class Views
{
    static readonly JsonSerializerOptions Output = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static IResult Json(JsonNode node, int statusCode = 200) =>
        Results.Text(node?.ToJsonString(Output) ?? "null", "application/json; charset=utf-8", statusCode: statusCode);

    public static IResult NotFound(string what) =>
        Json(new JsonObject { ["Message"] = what + " not found" }, 404);

    static JsonArray Array<T>(IEnumerable<T> items, Func<T, JsonNode> map) => new JsonArray(items.Select(map).ToArray());

    static JsonArray Strings(IEnumerable<string> items) => new JsonArray(items.Select(s => (JsonNode)JsonValue.Create(s)).ToArray());

    public static string LocationName(Store store, int? id) => store.Location(id)?.Name;

    /// <summary>AuctionSessionPublicMinimal: a row of the session lists, and the session deep link.</summary>
    public static JsonObject SessionMinimal(Store store, Session s, User user)
    {
        var auction = store.AuctionOf(s);
        var auctioneer = store.Auctioneer(auction.AuctioneerID);
        var live = !store.IsTimed(s);
        return new JsonObject
        {
            ["AuctionID"] = auction.AuctionID,
            ["AuctionTitle"] = auction.Title,
            ["SessionID"] = s.SessionID,
            ["SessionTitle"] = s.Title,
            ["DateUpdated"] = store.StartedUtc,
            ["SessionDate"] = s.StartUtc,
            ["TimedSessionEstimatedMillisecondsRemaining"] = store.SessionMillisecondsRemaining(s),
            ["Demo"] = s.Demo,
            ["BiddingState"] = store.SessionState(s),
            ["Concluded"] = store.IsConcluded(s),
            ["LiveSwitch"] = s.LiveSwitch,
            ["ItemCount"] = store.ItemsHidden(s) ? 0 : store.ItemsOf(s).Count(),
            ["CustomThumbnail"] = s.CustomThumbnail,
            ["CategoryName"] = store.Category(s.CategoryID)?.Name,
            ["DisableLiveBidding"] = !live,
            ["AllowAbsenteeBidding"] = true,
            ["AllowSilentBidding"] = false,
            ["AllowLiveBidding"] = live,
            ["Address"] = s.Address,
            ["City"] = s.City,
            ["Province"] = LocationName(store, s.ProvinceLocationID),
            ["Country"] = LocationName(store, s.CountryLocationID),
            ["PostalCode"] = s.PostalCode,
            ["AuctioneerID"] = auctioneer.AuctioneerID,
            ["AuctioneerName"] = auctioneer.Name,
            ["BidderID"] = store.BidderOf(user, auction.AuctionID)?.BidderID ?? 0,
            ["ShowWinningBidOnlyIfSignedIn"] = false,
        };
    }

    /// <summary>The auction's next session still running or to come, or null.</summary>
    public static int? NextSessionID(Store store, Auction a) =>
        store.Sessions.Where(x => x.AuctionID == a.AuctionID && !store.IsConcluded(x))
                      .OrderBy(x => x.StartUtc).Select(x => (int?)x.SessionID).FirstOrDefault();

    /// <summary>AuctionPublic: the auction with this session folded in.</summary>
    public static JsonObject AuctionPublic(Store store, Session s, User user)
    {
        var auction = store.AuctionOf(s);
        var auctioneer = store.Auctioneer(auction.AuctioneerID);
        return new JsonObject
        {
            ["AuctionID"] = auction.AuctionID,
            ["AuctioneerDateUpdated"] = store.StartedUtc,
            ["AuctioneerID"] = auctioneer.AuctioneerID,
            ["AuctioneerName"] = auctioneer.Name,
            ["AuctioneerWebsite"] = auctioneer.Website,
            ["AuctioneerCity"] = auctioneer.City,
            ["AuctioneerProvince"] = LocationName(store, auctioneer.ProvinceLocationID),
            ["AuctioneerCountry"] = LocationName(store, auctioneer.CountryLocationID),
            ["Demo"] = s.Demo,
            ["Title"] = auction.Title,
            ["Description"] = auction.Description,
            ["NextSessionID"] = NextSessionID(store, auction),
            ["CurrencyCode"] = auction.CurrencyCode,
            ["ShippingDetails"] = auction.ShippingDetails,
            ["PaymentDetails"] = auction.PaymentDetails,
            ["TaxDetails"] = auction.TaxDetails,
            ["OtherDetails"] = auction.OtherDetails,
            ["Terms"] = auction.Terms,
            ["Address"] = s.Address,
            ["City"] = s.City,
            ["Province"] = LocationName(store, s.ProvinceLocationID),
            ["PostalCode"] = s.PostalCode,
            ["Country"] = LocationName(store, s.CountryLocationID),
            ["Phone"] = auctioneer.Phone,
            ["PhoneTollFree"] = null,
            ["Latitude"] = 0m,
            ["Longitude"] = 0m,
            ["EventFee"] = auction.EventFee,
            ["EnableAutoApprove"] = auction.EnableAutoApprove,
            ["EnableSpendingLimit"] = auction.EnableSpendingLimit,
            ["BidderApprovalStatus"] = store.BidderOf(user, auction.AuctionID)?.ApprovalStatus,
            ["Concluded"] = store.IsConcluded(s),
            ["BiddingState"] = store.SessionState(s),
            ["SessionID"] = s.SessionID,
            ["SessionDate"] = s.StartUtc,
            ["SessionTitle"] = s.Title,
            ["SessionDateLocal"] = store.LocalTime(auction, s.StartUtc),
            ["TimeZoneName"] = auction.TimeZoneName,
            ["PreviewDetails"] = auction.PreviewDetails,
            ["LiveSwitch"] = s.LiveSwitch,
            ["MaskAllItemsAsUndisclosed"] = false,
        };
    }

    /// <summary>SessionDetails.CompactItemList: the session's lots in list order (previous/next).</summary>
    public static JsonObject CompactItems(IEnumerable<Item> items) => new JsonObject
    {
        ["CompactItems"] = Array(items, i => new JsonObject
        {
            ["ItemID"] = i.ItemID,
        })
    };

    public static JsonArray MediaUrls(Store store, Item i) =>
        Array(i.Media.Select((m, n) => (m, n)), x => new JsonObject
        {
            ["URL"] = Uri.IsWellFormedUriString(x.m.URL, UriKind.Absolute) ? x.m.URL : store.MediaRoot.TrimEnd('/') + "/" + x.m.URL.TrimStart('/'),
            ["ContentType"] = x.m.ContentType,
            ["DisplayOrder"] = x.n + 1,
            ["DateCreated"] = i.DateCreated,
        });

    /// <summary>ItemListerPublic: an item of a list (session items, search, refresh).</summary>
    public static JsonObject ItemLister(Store store, Item i, User user)
    {
        var s = store.SessionOf(i);
        var auction = store.AuctionOf(s);
        var st = store.StandingOf(i);
        var winner = store.HasWinner(i);
        return new JsonObject
        {
            ["ItemID"] = i.ItemID,
            ["ItemGroupID"] = i.ItemGroupID,
            ["AuctionID"] = auction.AuctionID,
            ["Lot"] = i.Lot,
            ["ALot"] = i.ALot,
            ["Title"] = i.Title,
            ["ImageCount"] = i.ImageCount,
            ["MediaUrls"] = MediaUrls(store, i),
            ["DateUpdated"] = i.DateUpdated,
            ["CurrentBidAmount"] = st.Amount,
            ["WinningBidAmount"] = winner ? st.Amount : null,
            ["MinimumBidAmount"] = store.MinimumBid(i),
            ["UsersMaxBidAmount"] = store.UsersMaxBid(user, i),
            ["TimedItemMillisecondsRemaining"] = store.MillisecondsRemaining(i),
            ["SessionIsConcluded"] = store.IsConcluded(s),
            ["SessionIsLive"] = store.IsLive(s),
            ["SessionDate"] = s.StartUtc,
            ["PreAuctionPeriod"] = s.PreAuctionPeriod,
            ["PreAuctionPeriodHidesItems"] = s.PreAuctionPeriodHidesItems,
            ["ItemBookmarked"] = store.IsBookmarked(user, i) ? i.ItemID : 0,
            ["ItemNotificationSubscribed"] = store.IsSubscribed(user, i) ? i.ItemID : 0,
            ["BidderApprovalStatus"] = store.BidderOf(user, auction.AuctionID)?.ApprovalStatus,
        };
    }

    /// <summary>BidderPublic of the signed-in user in an auction, or null when not registered there.</summary>
    public static JsonObject BidderPublic(Store store, User user, int auctionID)
    {
        var b = store.BidderOf(user, auctionID);
        if (b == null) return null;
        return new JsonObject
        {
            ["ApprovalStatus"] = b.ApprovalStatus,
            ["Email"] = user.Email,
            ["FName"] = user.FName,
            ["LName"] = user.LName,
            ["BillingAddress"] = user.Address,
            ["BillingCity"] = user.City,
            ["BillingProvinceLocationID"] = user.ProvinceLocationID,
            ["BillingProvince"] = LocationName(store, user.ProvinceLocationID),
            ["BillingCountryLocationID"] = user.CountryLocationID,
            ["BillingCountry"] = LocationName(store, user.CountryLocationID),
            ["BillingPostalCode"] = user.PostalCode,
            ["CellPhone"] = user.CellPhone,
            ["SpendingLimit"] = b.SpendingLimit,
            ["SpendingLimitUsed"] = b.SpendingLimitUsed,
        };
    }

    /// <summary>ItemPagePublic: everything the item page and the max-bid page read.</summary>
    public static JsonObject ItemPage(Store store, Item i, User user, string siteRoot)
    {
        var s = store.SessionOf(i);
        var auction = store.AuctionOf(s);
        var auctioneer = store.Auctioneer(auction.AuctioneerID);
        var bidder = store.BidderOf(user, auction.AuctionID);
        var st = store.StandingOf(i);
        var winner = store.HasWinner(i);
        var category = store.Category(i.CategoryID);
        var parent = store.Category(category?.ParentCategoryID);
        var group = store.GroupOf(i).ToList();
        var sessionItems = store.ItemsOf(s).ToList();
        var ordered = Sorting.Sort(store, sessionItems, ItemSort.LotAsc);
        var live = !store.IsTimed(s);
        return new JsonObject
        {
            ["DateUpdated"] = i.DateUpdated,
            ["ItemID"] = i.ItemID,
            ["ItemGroupID"] = i.ItemGroupID,
            ["AuctionSessionID"] = s.SessionID,
            ["AuctionID"] = auction.AuctionID,
            ["AuctioneerID"] = auctioneer.AuctioneerID,
            ["Lot"] = i.Lot,
            ["ALot"] = i.ALot,
            ["Title"] = i.Title,
            ["Description"] = i.Description,
            ["SessionTitle"] = s.Title,
            ["AuctionTitle"] = auction.Title,
            ["SharedOrderIndexItems"] = Array(sessionItems.Where(x => x.Lot == i.Lot).OrderBy(x => x.ALot), x => ItemLister(store, x, user)),
            ["NextPrevData"] = CompactItems(ordered),
            ["Quantity"] = i.Quantity,
            ["LowEstimate"] = i.LowEstimate,
            ["HighEstimate"] = i.HighEstimate,
            ["ImageCount"] = i.ImageCount,
            ["CategoryID"] = i.CategoryID ?? 0,
            ["CategoryName"] = category?.Name,
            ["ParentCategoryID"] = parent?.CategoryID,
            ["ParentCategoryName"] = parent?.Name,
            ["CurrentBidderUsername"] = st.Leader?.Username,
            ["CurrentBidderPaddle"] = st.Leader == null ? null : store.BidderOf(st.Leader, auction.AuctionID)?.Paddle,
            ["CurrentBidAmount"] = st.Amount,
            ["CurrentBPAmount"] = st.Amount.HasValue ? store.BuyersPremium(auction, st.Amount.Value) : null,
            ["CurrentBidTakesAll"] = false,
            ["CurrentBidChoiceCount"] = st.Leader == null ? 0 : 1,
            ["CurrentBidIsWinner"] = winner,
            ["ItemCountInGroup"] = group.Count,
            ["ItemCountInSession"] = sessionItems.Count,
            ["StartPrice"] = i.StartPrice,
            ["ReservePrice"] = i.ReservePrice,
            ["OpenedLive"] = null,
            ["MinimumBid"] = store.MinimumBid(i),
            ["ShowLotNumber"] = true,
            ["ShowBidIncrements"] = true,
            ["AllowChoice"] = group.Count > 1,
            ["AllowOffIncrementBidding"] = false,
            ["AllowCutBids"] = false,
            ["DisableLiveBiddingOnItem"] = false,
            ["SpendingLimitRemaining"] = bidder?.SpendingLimit - bidder?.SpendingLimitUsed,
            ["ShowWinningBidOnlyIfSignedIn"] = false,
            ["ShowWinningBidBPCombined"] = false,
            ["ShowWinningBid"] = true,
            ["ShowSystemBidderBP"] = false,
            ["ShowWinningBidBuyersPremium"] = auction.BuyersPremiums.Count > 0,
            ["MaskAllIdentities"] = false,
            ["MaskUsernames"] = false,
            ["PreAuctionPeriodHidesItems"] = s.PreAuctionPeriodHidesItems,
            ["PreAuctionPeriod"] = s.PreAuctionPeriod,
            ["MaskAllItemsAsUndisclosed"] = false,
            ["MaskUnsoldItemsAsUndisclosed"] = false,
            ["SessionDate"] = s.StartUtc,
            ["SessionDateLocal"] = store.LocalTime(auction, s.StartUtc),
            ["ItemMillisecondsRemaining"] = store.MillisecondsRemaining(i),
            ["TimeZoneName"] = auction.TimeZoneName,
            ["TimeZoneOffset"] = auction.TimeZoneOffsetMinutes,
            ["SessionIsConcluded"] = store.IsConcluded(s),
            ["SessionIsLive"] = store.IsLive(s),
            ["AuctionLiveSessionsCount"] = store.Sessions.Count(x => x.AuctionID == auction.AuctionID && !store.IsTimed(x)),
            ["Demo"] = s.Demo,
            ["ApprovalStatus"] = bidder?.ApprovalStatus,
            ["Bookmarked"] = store.IsBookmarked(user, i) ? i.ItemID : 0,
            ["ItemNotificationSubscribed"] = store.IsSubscribed(user, i) ? i.ItemID : 0,
            ["CurrencyCode"] = auction.CurrencyCode,
            ["AuctioneerName"] = auctioneer.Name,
            ["AuctioneerWebsite"] = auctioneer.Website,
            ["AuctioneerCity"] = auctioneer.City,
            ["AuctioneerProvinceLocationID"] = auctioneer.ProvinceLocationID,
            ["AuctioneerProvince"] = LocationName(store, auctioneer.ProvinceLocationID),
            ["AuctioneerCountryLocationID"] = auctioneer.CountryLocationID,
            ["AuctioneerCountry"] = LocationName(store, auctioneer.CountryLocationID),
            ["AuctioneerPhone"] = auctioneer.Phone,
            ["AuctioneerDateUpdated"] = store.StartedUtc,
            ["PreviewDetails"] = auction.PreviewDetails,
            ["ShippingDetails"] = auction.ShippingDetails,
            ["PaymentDetails"] = auction.PaymentDetails,
            ["TaxDetails"] = auction.TaxDetails,
            ["OtherDetails"] = auction.OtherDetails,
            ["Terms"] = auction.Terms,
            ["BiddingFineText"] = "Bids are binding. Buyer's premium and taxes are added to the hammer price.",
            ["TimedInterval"] = s.TimedInterval,
            ["TimedExtension"] = s.TimedExtension,
            ["TimedExtendIfWithin"] = s.TimedExtendIfWithin,
            ["TimedNumberOfExtensions"] = s.TimedNumberOfExtensions,
            ["Address"] = s.Address,
            ["City"] = s.City,
            ["ProvinceLocationID"] = s.ProvinceLocationID,
            ["Province"] = LocationName(store, s.ProvinceLocationID),
            ["PostalCode"] = s.PostalCode,
            ["CountryLocationID"] = s.CountryLocationID,
            ["Country"] = LocationName(store, s.CountryLocationID),
            ["CurrentUserMaxBid"] = store.UsersMaxBid(user, i),
            ["ItemCanonicalURL"] = siteRoot + "/items/" + i.ItemID,
            ["MediaUrls"] = MediaUrls(store, i),
            ["GroupedItems"] = Array(group, g => new JsonObject
            {
                ["ItemID"] = g.ItemID,
                ["Lot"] = g.Lot,
                ["ALot"] = g.ALot,
                ["Title"] = g.Title,
                ["ImageCount"] = g.ImageCount,
                ["Quantity"] = g.Quantity,
                ["DateUpdated"] = g.DateUpdated,
            }),
            ["SessionCategories"] = Array(sessionItems.Select(x => x.CategoryID).Distinct().Select(store.Category).Where(c => c != null), c => new JsonObject
            {
                ["CategoryID"] = c.CategoryID,
                ["CategoryName"] = c.Name,
                ["ParentCategoryName"] = store.Category(c.ParentCategoryID)?.Name,
            }),
            ["BuyersPremiums"] = Array(auction.BuyersPremiums, r => new JsonObject
            {
                ["RangeStart"] = r.RangeStart,
                ["RangeEnd"] = r.RangeEnd,
                ["Percentage"] = r.Percentage,
            }),
            ["BidIncrements"] = Array(auction.BidIncrements, r => new JsonObject
            {
                ["RangeStart"] = r.RangeStart,
                ["RangeEnd"] = r.RangeEnd,
                ["Increment"] = r.Increment,
            }),
            ["Taxes"] = Array(auction.Taxes, t => new JsonObject
            {
                ["Name"] = t.Name,
                ["Percentage"] = t.Percentage,
            }),
            ["PaymentMethodNames"] = Strings(auction.PaymentMethodNames),
            ["AllowPreBidding"] = live,
            ["SilentPreBidding"] = false,
            ["SessionHasLiveBidding"] = live,
            ["BiddingState"] = store.ItemState(i),
            ["AlternateBiddingWebsite"] = null,
            ["FeeName"] = auction.FeeName,
            ["FeeAmount"] = auction.FeeAmount,
        };
    }

    /// <summary>AuctioneerPublic: the auctioneer page.</summary>
    public static JsonObject AuctioneerPublic(Store store, Auctioneer a) => new JsonObject
    {
        ["AuctioneerID"] = a.AuctioneerID,
        ["DateUpdated"] = store.StartedUtc,
        ["Name"] = a.Name,
        ["Address"] = a.Address,
        ["City"] = a.City,
        ["Province"] = LocationName(store, a.ProvinceLocationID),
        ["Country"] = LocationName(store, a.CountryLocationID),
        ["PostalCode"] = a.PostalCode,
        ["Phone"] = a.Phone,
        ["Fax"] = a.Fax,
        ["Email"] = a.Email,
        ["Website"] = a.Website,
        ["Description"] = a.Description,
        ["MerchantTypeName"] = a.MerchantTypeName,
        ["MerchantCurrencyCode"] = a.MerchantCurrencyCode,
        ["MerchantStatementName"] = a.MerchantStatementName,
        ["MerchantType"] = a.MerchantType,
    };

    /// <summary>CloudSearchNumericFacetDetail list from (value, name) pairs, biggest count first.</summary>
    public static JsonArray Facets(IEnumerable<(int Value, string Name)> keys) =>
        Array(keys.Where(k => k.Name != null).GroupBy(k => k.Value)
                  .Select(g => (Value: g.Key, Name: g.First().Name, Count: g.Count()))
                  .OrderByDescending(f => f.Count).ThenBy(f => f.Name),
              f => new JsonObject { ["Value"] = f.Value, ["Name"] = f.Name, ["Count"] = f.Count });
}

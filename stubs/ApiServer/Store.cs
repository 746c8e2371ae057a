// Stand-in for the auction site's API (which cannot be had): the in-memory store behind it.
// One Store is loaded from data.json at start; every endpoint reads and changes it under
// lock (store.Sync). Times in data.json are relative to the load time (Store.StartedUtc), so
// timed lots really open and close while the server runs. Tests may change any field directly
// (e.g. Version.MinimumVersion, Maintenance.UpComming, Item.EndsUtc) while holding Sync.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace caldaZo.ApiServer;

public partial class Store
{
    public readonly object Sync = new object();

    /// <summary>When the data was loaded (UTC, whole seconds); relative times count from here.</summary>
    public DateTime StartedUtc { get; private set; }

    public DateTime Now => DateTime.UtcNow;

    /// <summary>Prefix for media URLs stored relative in data.json (set to the server's address + "/media" at start).</summary>
    public string MediaRoot { get; set; } = "";

    public VersionInfo Version { get; set; } = new VersionInfo();
    public List<SessionType> SessionTypes { get; set; } = new();
    public List<Category> Categories { get; set; } = new();
    public List<Location> Locations { get; set; } = new();
    public List<Auctioneer> Auctioneers { get; set; } = new();
    public List<Auction> Auctions { get; set; } = new();
    public List<Session> Sessions { get; set; } = new();
    public List<Item> Items { get; set; } = new();
    public List<User> Users { get; set; } = new();
    public List<Bidder> Bidders { get; set; } = new();
    public List<MaxBid> MaxBids { get; set; } = new();
    public List<UserItem> Bookmarks { get; set; } = new();
    public List<UserItem> ItemNotifications { get; set; } = new();

    /// <summary>Sign-in tokens (the "Authorization: Bearer" value) to RegistrantID.</summary>
    public Dictionary<string, int> Tokens { get; } = new(StringComparer.Ordinal);

    static readonly JsonSerializerOptions LoadOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    public static Store Load(string path)
    {
        var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), LoadOptions);
        var now = DateTime.UtcNow;
        store.StartedUtc = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        store.Version.Maintenance ??= new Maintenance();
        store.Version.Maintenance.StartTime = store.StartedUtc.AddMinutes(store.Version.Maintenance.StartsInMinutes);
        foreach (var s in store.Sessions)
            s.StartUtc = store.StartedUtc.AddMinutes(s.StartsInMinutes);
        foreach (var i in store.Items)
        {
            if (i.ItemGroupID == 0) i.ItemGroupID = i.ItemID;
            if (i.Quantity <= 0) i.Quantity = 1;
            i.ALot ??= "";
            i.EndsUtc = i.EndsInMinutes.HasValue ? store.StartedUtc.AddMinutes(i.EndsInMinutes.Value) : null;
            i.DateCreated = i.DateUpdated = store.StartedUtc;
        }
        foreach (var b in store.MaxBids)
            b.PlacedUtc = store.StartedUtc.AddMinutes(-b.MinutesAgo);
        return store;
    }

    // ---- lookups ----

    public Auction Auction(int id) => Auctions.FirstOrDefault(a => a.AuctionID == id);
    public Session Session(int id) => Sessions.FirstOrDefault(s => s.SessionID == id);
    public Item Item(int id) => Items.FirstOrDefault(i => i.ItemID == id);
    public Auctioneer Auctioneer(int id) => Auctioneers.FirstOrDefault(a => a.AuctioneerID == id);
    public Location Location(int? id) => id == null ? null : Locations.FirstOrDefault(l => l.LocationID == id);
    public Category Category(int? id) => id == null ? null : Categories.FirstOrDefault(c => c.CategoryID == id);
    public SessionType SessionType(int id) => SessionTypes.FirstOrDefault(t => t.ID == id);
    public User User(int registrantID) => Users.FirstOrDefault(u => u.RegistrantID == registrantID);
    public Auction AuctionOf(Session s) => Auction(s.AuctionID);
    public Auctioneer AuctioneerOf(Session s) => Auctioneer(AuctionOf(s).AuctioneerID);
    public Session SessionOf(Item i) => Session(i.SessionID);
    public IEnumerable<Item> ItemsOf(Session s) => Items.Where(i => i.SessionID == s.SessionID);
    public IEnumerable<Item> GroupOf(Item i) => Items.Where(x => x.ItemGroupID == i.ItemGroupID).OrderBy(x => x.Lot).ThenBy(x => x.ALot);

    public Bidder BidderOf(User u, int auctionID) =>
        u == null ? null : Bidders.FirstOrDefault(b => b.RegistrantID == u.RegistrantID && b.AuctionID == auctionID);

    public bool IsBookmarked(User u, Item i) => u != null && Bookmarks.Any(b => b.RegistrantID == u.RegistrantID && b.ItemID == i.ItemID);
    public bool IsSubscribed(User u, Item i) => u != null && ItemNotifications.Any(b => b.RegistrantID == u.RegistrantID && b.ItemID == i.ItemID);

    // ---- sign-in tokens (accounts endpoints build on these) ----

    public string IssueToken(User u)
    {
        var token = Guid.NewGuid().ToString("N");
        Tokens[token] = u.RegistrantID;
        return token;
    }

    public User UserForToken(string token) =>
        token != null && Tokens.TryGetValue(token, out var id) && !TokenExpired(token) ? User(id) : null;

    /// <summary>The signed-in user of a request ("Authorization: Bearer &lt;token&gt;"), or null.</summary>
    public User UserFrom(HttpContext ctx)
    {
        string header = ctx.Request.Headers.Authorization;
        if (string.IsNullOrWhiteSpace(header)) return null;
        header = header.Trim();
        if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) header = header.Substring(7).Trim();
        return UserForToken(header);
    }

    // ---- session and item state ----

    public bool IsTimed(Session s) => s.TypeID == 1;

    /// <summary>BiddingStateType name of a session, worked out from its type and the clock.</summary>
    public string SessionState(Session s)
    {
        var now = Now;
        if (IsTimed(s))
        {
            var ends = ItemsOf(s).Where(i => i.EndsUtc.HasValue).Select(i => i.EndsUtc.Value).ToList();
            if (ends.Count == 0) return s.StartUtc > now ? "TimedBidding" : "Finished";
            return ends.Max() > now ? "TimedBidding" : "Finished";
        }
        if (now < s.StartUtc) return "PreLiveBidding";
        if (now < s.StartUtc.AddMinutes(s.DurationMinutes)) return "LiveBidding";
        return "Finished";
    }

    public bool IsConcluded(Session s) => SessionState(s) == "Finished";
    public bool IsLive(Session s) => SessionState(s) == "LiveBidding";

    public bool IsOpen(Item i)
    {
        var s = SessionOf(i);
        if (IsTimed(s) && i.EndsUtc.HasValue) return i.EndsUtc.Value > Now;
        return !IsConcluded(s);
    }

    /// <summary>The item's own state: its session's, or Finished once the lot has closed.</summary>
    public string ItemState(Item i) => IsOpen(i) ? SessionState(SessionOf(i)) : "Finished";

    /// <summary>When the lot closes (timed) or its session starts (live).</summary>
    public DateTime ClosingUtc(Item i) => i.EndsUtc ?? SessionOf(i).StartUtc;

    public long MillisecondsRemaining(Item i)
    {
        if (!IsOpen(i) || !i.EndsUtc.HasValue) return 0;
        return (long)(i.EndsUtc.Value - Now).TotalMilliseconds;
    }

    public long SessionMillisecondsRemaining(Session s)
    {
        if (!IsTimed(s) || IsConcluded(s)) return 0;
        var last = ItemsOf(s).Where(i => i.EndsUtc.HasValue).Select(i => i.EndsUtc.Value).DefaultIfEmpty(s.StartUtc).Max();
        return Math.Max(0, (long)(last - Now).TotalMilliseconds);
    }

    /// <summary>True while the session's items are hidden before its pre-auction period.</summary>
    public bool IsNowBeforePreAuctionPeriod(Session s) =>
        s.PreAuctionPeriod.HasValue && Now < s.StartUtc.AddSeconds(-s.PreAuctionPeriod.Value);

    public bool ItemsHidden(Session s) => s.PreAuctionPeriodHidesItems && IsNowBeforePreAuctionPeriod(s);

    public DateTime LocalTime(Auction a, DateTime utc) =>
        DateTime.SpecifyKind(utc.AddMinutes(a.TimeZoneOffsetMinutes), DateTimeKind.Unspecified);

    // ---- money ----

    public decimal Increment(Auction a, decimal amount)
    {
        var range = a.BidIncrements?.FirstOrDefault(r => r.Includes(amount));
        return range?.Increment ?? 1m;
    }

    public decimal BuyersPremium(Auction a, decimal amount)
    {
        var range = a.BuyersPremiums?.FirstOrDefault(r => r.Includes(amount));
        return range == null ? 0m : Math.Round(amount * range.Percentage / 100m, 2);
    }

    /// <summary>
    /// Where the bidding on an item's group stands: max bids compete by proxy, the leader pays
    /// one increment over the runner-up (never above their own max), at least the start price,
    /// and up to the reserve when the leader's max reaches it. Ties go to the earlier bid.
    /// </summary>
    public Standing StandingOf(Item item)
    {
        var bids = MaxBids.Where(b => b.ItemGroupID == item.ItemGroupID)
                          .OrderByDescending(b => b.Amount).ThenBy(b => b.PlacedUtc).ToList();
        var standing = new Standing { BidCount = bids.Count };
        if (bids.Count == 0) return standing;

        var top = bids[0];
        var auction = AuctionOf(SessionOf(item));
        decimal amount = item.StartPrice;
        var second = bids.Skip(1).FirstOrDefault(b => b.RegistrantID != top.RegistrantID);
        if (second != null)
            amount = Math.Max(amount, second.Amount == top.Amount ? top.Amount : Math.Min(top.Amount, second.Amount + Increment(auction, second.Amount)));
        if (item.ReservePrice.HasValue && top.Amount >= item.ReservePrice.Value)
            amount = Math.Max(amount, item.ReservePrice.Value);
        amount = Math.Min(amount, top.Amount);

        standing.Amount = amount;
        standing.Leader = User(top.RegistrantID);
        standing.ReserveMet = !item.ReservePrice.HasValue || amount >= item.ReservePrice.Value;
        return standing;
    }

    /// <summary>The least the next max bid must be.</summary>
    public decimal MinimumBid(Item item)
    {
        var st = StandingOf(item);
        if (st.Amount == null) return item.StartPrice;
        return st.Amount.Value + Increment(AuctionOf(SessionOf(item)), st.Amount.Value);
    }

    public decimal? UsersMaxBid(User u, Item item) =>
        u == null ? null : MaxBids.Where(b => b.RegistrantID == u.RegistrantID && b.ItemGroupID == item.ItemGroupID)
                                  .Select(b => (decimal?)b.Amount).DefaultIfEmpty(null).Max();

    /// <summary>True when the lot has closed with a bid that met the reserve.</summary>
    public bool HasWinner(Item item)
    {
        if (IsOpen(item)) return false;
        var st = StandingOf(item);
        return st.Leader != null && st.ReserveMet;
    }
}

public class Standing
{
    public decimal? Amount { get; set; }
    public User Leader { get; set; }
    public int BidCount { get; set; }
    public bool ReserveMet { get; set; }
}

public class VersionInfo
{
    /// <summary>Oldest app version still served; older ones are told they are not supported.</summary>
    public string MinimumVersion { get; set; } = "1.0.0";
    public Maintenance Maintenance { get; set; } = new Maintenance();
}

public class Maintenance
{
    public bool UpComming { get; set; }
    public int StartsInMinutes { get; set; }
    [JsonIgnore] public DateTime StartTime { get; set; }
    public string Message { get; set; } = "";
}

public class SessionType
{
    public int ID { get; set; }
    public string Name { get; set; }
}

public class Category
{
    public int CategoryID { get; set; }
    public string Name { get; set; }
    public int? ParentCategoryID { get; set; }
}

public class Location
{
    public int LocationID { get; set; }
    public int ParentLocationID { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
    public int DisplayOrder { get; set; }
}

public class Auctioneer
{
    public int AuctioneerID { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public string City { get; set; }
    public int? ProvinceLocationID { get; set; }
    public int? CountryLocationID { get; set; }
    public string PostalCode { get; set; }
    public string Phone { get; set; }
    public string Fax { get; set; }
    public string Email { get; set; }
    public string Website { get; set; }
    public string Description { get; set; }
    public int MerchantType { get; set; }
    public string MerchantTypeName { get; set; }
    public string MerchantCurrencyCode { get; set; }
    public string MerchantStatementName { get; set; }
}

public class AmountRange
{
    public decimal RangeStart { get; set; }
    /// <summary>Exclusive; null means no upper end.</summary>
    public decimal? RangeEnd { get; set; }
    public bool Includes(decimal amount) => amount >= RangeStart && (RangeEnd == null || amount < RangeEnd.Value);
}

public class BidIncrement : AmountRange
{
    public decimal Increment { get; set; }
}

public class BuyersPremium : AmountRange
{
    public decimal Percentage { get; set; }
}

public class AuctionTax
{
    public string Name { get; set; }
    public decimal Percentage { get; set; }
}

public class Auction
{
    public int AuctionID { get; set; }
    public int AuctioneerID { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string CurrencyCode { get; set; }
    public string TimeZoneName { get; set; }
    public int TimeZoneOffsetMinutes { get; set; }
    public decimal EventFee { get; set; }
    public bool EnableAutoApprove { get; set; }
    public bool EnableSpendingLimit { get; set; }
    public string PreviewDetails { get; set; }
    public string ShippingDetails { get; set; }
    public string PaymentDetails { get; set; }
    public string TaxDetails { get; set; }
    public string OtherDetails { get; set; }
    public string Terms { get; set; }
    public string FeeName { get; set; }
    public decimal? FeeAmount { get; set; }
    public List<BidIncrement> BidIncrements { get; set; } = new();
    public List<BuyersPremium> BuyersPremiums { get; set; } = new();
    public List<AuctionTax> Taxes { get; set; } = new();
    public List<string> PaymentMethodNames { get; set; } = new();
}

public class Session
{
    public int SessionID { get; set; }
    public int AuctionID { get; set; }
    public string Title { get; set; }
    /// <summary>SessionTypes.ID: 1 timed (lots close one by one), 2 live webcast.</summary>
    public int TypeID { get; set; }
    public int? CategoryID { get; set; }
    public int StartsInMinutes { get; set; }
    [JsonIgnore] public DateTime StartUtc { get; set; }
    /// <summary>Live sessions: how long the live sale runs.</summary>
    public int DurationMinutes { get; set; }
    public string Address { get; set; }
    public string City { get; set; }
    public int? ProvinceLocationID { get; set; }
    public int? CountryLocationID { get; set; }
    public string PostalCode { get; set; }
    public bool CustomThumbnail { get; set; }
    public bool LiveSwitch { get; set; }
    public bool Demo { get; set; }
    /// <summary>Seconds before the start when pre-bidding opens.</summary>
    public int? PreAuctionPeriod { get; set; }
    public bool PreAuctionPeriodHidesItems { get; set; }
    public int TimedInterval { get; set; }
    public int TimedExtension { get; set; }
    public int TimedExtendIfWithin { get; set; }
    public int TimedNumberOfExtensions { get; set; }
}

public class MediaEntry
{
    public string URL { get; set; }
    public string ContentType { get; set; }
}

public class Item
{
    public int ItemID { get; set; }
    public int SessionID { get; set; }
    /// <summary>Items sharing a group are bid on together (bidder's choice); defaults to ItemID.</summary>
    public int ItemGroupID { get; set; }
    public int Lot { get; set; }
    public string ALot { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public int? CategoryID { get; set; }
    public int Quantity { get; set; }
    public decimal StartPrice { get; set; }
    public decimal? ReservePrice { get; set; }
    public decimal? LowEstimate { get; set; }
    public decimal? HighEstimate { get; set; }
    public int ImageCount { get; set; }
    public List<MediaEntry> Media { get; set; } = new();
    /// <summary>Timed lots: minutes from the server's start to the close.</summary>
    public int? EndsInMinutes { get; set; }
    [JsonIgnore] public DateTime? EndsUtc { get; set; }
    [JsonIgnore] public DateTime DateCreated { get; set; }
    [JsonIgnore] public DateTime DateUpdated { get; set; }
    [JsonIgnore] public string LotText => Lot + ALot;
}

public partial class User
{
    public int RegistrantID { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string Email { get; set; }
    public string FName { get; set; }
    public string LName { get; set; }
    public string CellPhone { get; set; }
    public string Address { get; set; }
    public string City { get; set; }
    public int? ProvinceLocationID { get; set; }
    public int? CountryLocationID { get; set; }
    public string PostalCode { get; set; }
}

public class Bidder
{
    public int RegistrantID { get; set; }
    public int AuctionID { get; set; }
    public int BidderID { get; set; }
    public string Paddle { get; set; }
    /// <summary>ApprovalStatusType name: Pending, Approved, Denied, CreditCardBlackListed.</summary>
    public string ApprovalStatus { get; set; }
    public decimal? SpendingLimit { get; set; }
    public decimal SpendingLimitUsed { get; set; }
}

public class MaxBid
{
    public int RegistrantID { get; set; }
    public int ItemGroupID { get; set; }
    public decimal Amount { get; set; }
    public int MinutesAgo { get; set; }
    [JsonIgnore] public DateTime PlacedUtc { get; set; }
}

public class UserItem
{
    public int RegistrantID { get; set; }
    public int ItemID { get; set; }
}

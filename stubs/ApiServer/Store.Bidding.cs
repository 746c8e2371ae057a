// Stand-in for the auction site's API (which cannot be had): the store's rules for getting
// approved for an auction, placing max bids, bookmarks and item alerts, and the user's items.
// An auction's sign-up requirements are seeded in data.json ("SignUpRules"); an auction without
// an entry asks only for the basics (name, email, address, a phone, the terms). A submitted form
// is kept in SignUps and prefills the user's next form. A new card given with a form is stored
// through the payments rules (Store.AddCard). Callers hold Sync.
namespace caldaZo.ApiServer;

public partial class Store
{
    public List<SignUpRules> SignUpRules { get; set; } = new();
    public List<SignUp> SignUps { get; set; } = new();

    public SignUpRules RulesOf(Auction a) =>
        SignUpRules.FirstOrDefault(r => r.AuctionID == a.AuctionID) ?? new SignUpRules { AuctionID = a.AuctionID };

    /// <summary>The user's last submitted form (any auction), or null.</summary>
    public SignUp LastSignUp(User u) => SignUps.LastOrDefault(s => s.RegistrantID == u.RegistrantID);

    /// <summary>True when the user has been registered with the auctioneer before (any of its auctions).</summary>
    public bool KnowsBidder(User u, Auctioneer a) =>
        Bidders.Any(b => b.RegistrantID == u.RegistrantID && Auction(b.AuctionID)?.AuctioneerID == a.AuctioneerID);

    /// <summary>
    /// Why a form is refused, as the field codes the app turns into messages (empty when it is
    /// complete for the auction's rules).
    /// </summary>
    public List<string> SignUpErrors(Auction a, SignUp f)
    {
        var r = RulesOf(a);
        var errors = new List<string>();
        void need(bool ok, string code) { if (!ok) errors.Add(code); }
        static bool has(string s) => !string.IsNullOrWhiteSpace(s);

        need(has(f.FName) && has(f.LName), "names-invalid");
        need(has(f.Email), "email-invalid");
        need(has(f.CellPhone) || has(f.HomePhone) || has(f.WorkPhone), "phones-missing");
        need(has(f.BillingAddress), "billingAddress-missing");
        need(has(f.BillingCity), "billingCity-missing");
        need((f.BillingCountryLocationID ?? 0) > 0 || has(f.BillingCountry), "billingCountry-missing");
        need(has(f.BillingPostalCode), "billingPostalCode-missing");
        need(has(f.ShippingAddress), "shippingAddress-missing");
        need(has(f.ShippingCity), "shippingCity-missing");
        need((f.ShippingCountryLocationID ?? 0) > 0 || has(f.ShippingCountry), "shippingCountry-missing");
        need(has(f.ShippingPostalCode), "shippingPostalCode-missing");
        if (r.RequiresIDNumber)
        {
            need(has(f.IDType), "idType-missing");
            need(has(f.IDNumber), "idNumber-missing");
            need((f.IDCountryLocationID ?? 0) > 0 || has(f.IDCountry), "idCountry-missing");
        }
        if (r.RequiresBirthDate)
        {
            if (f.BirthDate == null) errors.Add("birthDate-missing");
            else need(f.BirthDate.Value < Now.AddYears(-10), "birthDate-invalid");
        }
        if (r.RequiresFFLPAL)
            need(has(f.FFLPALLicense), "fflpalLicense-missing");
        if (r.RequiresFFLPALExpiry)
        {
            if (f.FFLPALLicenseExpiry == null) errors.Add("fflpalLicenseExpiry-missing");
            else need(f.FFLPALLicenseExpiry.Value > Now, "fflpalLicenseExpiry-invalid");
        }
        if (a.EnableSpendingLimit)
        {
            if (f.SpendingLimit == null) errors.Add("spendingLimit-missing");
            else need(f.SpendingLimit > 0, "spendingLimit-invalid");
        }
        return errors;
    }

    /// <summary>
    /// Registers the user for the auction with an accepted form: a new bidder, approved at once
    /// when the auction approves automatically, otherwise pending the auctioneer's review.
    /// </summary>
    public Bidder Register(User u, Auction a, SignUp f)
    {
        f.RegistrantID = u.RegistrantID;
        f.AuctionID = a.AuctionID;
        SignUps.Add(f);
        var id = Bidders.Select(b => b.BidderID).DefaultIfEmpty(5000).Max() + 1;
        var bidder = new Bidder
        {
            RegistrantID = u.RegistrantID,
            AuctionID = a.AuctionID,
            BidderID = id,
            Paddle = id.ToString(),
            ApprovalStatus = a.EnableAutoApprove ? "Approved" : "Pending",
            SpendingLimit = a.EnableSpendingLimit ? f.SpendingLimit : null,
        };
        Bidders.Add(bidder);
        return bidder;
    }

    /// <summary>The result word the app reads for a bidder's status (GetApproved's result and Result).</summary>
    public static string ApprovalResult(Bidder b) =>
        b == null ? null : b.ApprovalStatus == "CreditCardBlackListed" ? "CCBlacklisted" : b.ApprovalStatus;

    // ---- max bids ----

    /// <summary>True when the amount is a whole number of its range's increments above the range's start.</summary>
    public bool OnIncrement(Auction a, decimal amount)
    {
        var range = a.BidIncrements?.FirstOrDefault(r => r.Includes(amount));
        return range == null || range.Increment <= 0 || (amount - range.RangeStart) % range.Increment == 0;
    }

    /// <summary>The amounts on increment just below and just above an amount.</summary>
    public (decimal Lower, decimal Higher) NearestIncrements(Auction a, decimal amount)
    {
        var range = a.BidIncrements.First(r => r.Includes(amount));
        var lower = range.RangeStart + Math.Floor((amount - range.RangeStart) / range.Increment) * range.Increment;
        return (lower, lower + range.Increment);
    }

    /// <summary>
    /// Why a max bid is refused, as the code the app reads ("off-increment" for an amount between
    /// increments), or null when it can be placed. The minimum itself is always accepted.
    /// </summary>
    public string MaxBidError(User u, Item i, decimal amount)
    {
        var s = SessionOf(i);
        var auction = AuctionOf(s);
        var bidder = BidderOf(u, auction.AuctionID);
        if (bidder == null || bidder.ApprovalStatus != "Approved") return "not-approved";
        if (!IsOpen(i)) return "maxbidding-finished";
        if (ItemsHidden(s)) return "maxbidding-notavailable";
        var minimum = MinimumBid(i);
        if (amount < minimum) return "amount-toolow";
        if (amount <= (UsersMaxBid(u, i) ?? 0)) return "amount-undermax";
        if (amount != minimum && !OnIncrement(auction, amount)) return "off-increment";
        if (bidder.SpendingLimit.HasValue && bidder.SpendingLimit.Value - bidder.SpendingLimitUsed < amount) return "spendinglimit-toolow";
        return null;
    }

    /// <summary>Keeps the user's new max bid on the item's group in place of an earlier one.</summary>
    public void PlaceMaxBid(User u, Item i, decimal amount)
    {
        MaxBids.RemoveAll(b => b.RegistrantID == u.RegistrantID && b.ItemGroupID == i.ItemGroupID);
        MaxBids.Add(new MaxBid { RegistrantID = u.RegistrantID, ItemGroupID = i.ItemGroupID, Amount = amount, PlacedUtc = Now });
    }

    public bool IsLeader(User u, Item i) => u != null && StandingOf(i).Leader?.RegistrantID == u.RegistrantID;

    /// <summary>
    /// Where the user stands on an item they bid on: WINNING or LOSING while it is open, WON or
    /// LOST once it closed (won: the leader with the reserve met); null when they have no bid on it.
    /// </summary>
    public string MyItemMode(User u, Item i)
    {
        if (UsersMaxBid(u, i) == null) return null;
        if (IsOpen(i)) return IsLeader(u, i) ? "WINNING" : "LOSING";
        return HasWinner(i) && IsLeader(u, i) ? "WON" : "LOST";
    }

    // ---- bookmarks and item alerts ----

    /// <summary>Adds (on) or removes (off) the user's entry for the item in a list; false when nothing changed.</summary>
    public static bool Toggle(List<UserItem> list, User u, Item i, bool on)
    {
        bool present = list.Any(x => x.RegistrantID == u.RegistrantID && x.ItemID == i.ItemID);
        if (on == present) return false;
        if (on) list.Add(new UserItem { RegistrantID = u.RegistrantID, ItemID = i.ItemID });
        else list.RemoveAll(x => x.RegistrantID == u.RegistrantID && x.ItemID == i.ItemID);
        return true;
    }
}

/// <summary>What an auction asks of a bidder on top of the basics (AuctionApprovalPublic's SignUpRequires… flags).</summary>
public class SignUpRules
{
    public int AuctionID { get; set; }
    public bool RequiresIDNumber { get; set; }
    public bool RequiresBirthDate { get; set; }
    public bool RequiresFFLPAL { get; set; }
    public bool RequiresFFLPALExpiry { get; set; }
    public string FFLMessage { get; set; }
    public bool RequiresPaymentDetails { get; set; }
    public bool PaymentDetailsIsOptional { get; set; }
    public string AdditionalInstructions { get; set; }
}

/// <summary>A submitted sign-up form (the BidderPublic fields the stand-in keeps).</summary>
public class SignUp
{
    public int RegistrantID { get; set; }
    public int AuctionID { get; set; }
    public string Email { get; set; }
    public string FName { get; set; }
    public string LName { get; set; }
    public string BillingAddress { get; set; }
    public string BillingCity { get; set; }
    public int? BillingProvinceLocationID { get; set; }
    public string BillingProvince { get; set; }
    public int? BillingCountryLocationID { get; set; }
    public string BillingCountry { get; set; }
    public string BillingPostalCode { get; set; }
    public string ShippingAddress { get; set; }
    public string ShippingCity { get; set; }
    public int? ShippingProvinceLocationID { get; set; }
    public string ShippingProvince { get; set; }
    public int? ShippingCountryLocationID { get; set; }
    public string ShippingCountry { get; set; }
    public string ShippingPostalCode { get; set; }
    public string CellPhone { get; set; }
    public string HomePhone { get; set; }
    public string WorkPhone { get; set; }
    public string IDType { get; set; }
    public string IDNumber { get; set; }
    public int? IDCountryLocationID { get; set; }
    public string IDCountry { get; set; }
    public int? IDProvinceLocationID { get; set; }
    public string IDProvince { get; set; }
    public DateTime? BirthDate { get; set; }
    public string FFLPALLicense { get; set; }
    public DateTime? FFLPALLicenseExpiry { get; set; }
    public decimal? SpendingLimit { get; set; }
    public int? RegistrantPaymentMethodID { get; set; }
    public bool EnableOutBidNotification { get; set; }
    public bool EnableOutbidSmsAlert { get; set; }
    public bool EnableAuctionSessionReminder { get; set; }
}

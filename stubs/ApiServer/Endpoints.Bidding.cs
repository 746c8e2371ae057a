// Stand-in for the auction site's API (which cannot be had): getting approved for an auction and
// placing max bids. Each answers 401 when no one is signed in.
// GetApproved  GET /api/auctions/{auctionID}/approval
//   -> { Bidder: BidderPublic (prefilled from the user's last form, else the profile),
//        ApprovalStatus, AuctionApproval: AuctionApprovalPublic, result } ; result is the bidder's
//        status word (Approved, Pending, Denied, CCBlacklisted) or "" while not registered
// GetApproved  PUT /api/auctions/{auctionID}/approval   body { Bidder: BidderPublic, PaymentMethod:
//   RegistrantPaymentMethodPublic (RegistrantPaymentMethodID: a saved card, 0 a new card, -1 none) }
//   -> { Result, AuctionApproval: AuctionApprovalPublicMinimal }; a form missing what the auction
//   asks for answers 400 { error, info: [field codes] }, a refused card 400 with a payment code as
//   plain text (payment-number-invalid, payment-cvc-invalid, payment-expiry-expired, …)
// Place_Maxbids PUT /api/bids/max   body { MaxBidAmount ("123.00"), PreemptiveMaxBid, ItemGroupId, ChoiceItemIds }
//   -> { outbid }; refused: 400 with the code as plain text (not-approved, maxbidding-finished,
//   maxbidding-notavailable, amount-toolow, amount-undermax, spendinglimit-toolow), or for an
//   amount between increments 400 { error: "amount-offincrement", lower, higher }
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace caldaZo.ApiServer;

public static partial class ApiEndpoints
{
    static JsonElement? FormPart(Args a, string name)
    {
        if (a.Body is not JsonElement body) return null;
        foreach (var p in body.EnumerateObject())
            if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase) && p.Value.ValueKind == JsonValueKind.Object)
                return p.Value;
        return null;
    }

    static JsonElement? FormField(JsonElement? o, string name)
    {
        if (o == null) return null;
        foreach (var p in o.Value.EnumerateObject())
            if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase) && p.Value.ValueKind != JsonValueKind.Null)
                return p.Value;
        return null;
    }

    static string FormStr(JsonElement? o, string name) => FormField(o, name) is JsonElement v ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText()) : null;

    static int? FormInt(JsonElement? o, string name) =>
        int.TryParse(FormStr(o, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null;

    static decimal? FormDec(JsonElement? o, string name) =>
        decimal.TryParse(FormStr(o, name), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : null;

    static DateTime? FormDate(JsonElement? o, string name) =>
        FormField(o, name) is JsonElement v && v.ValueKind == JsonValueKind.String && v.TryGetDateTime(out var d) ? d : null;

    static bool FormBool(JsonElement? o, string name) => FormField(o, name) is JsonElement v && v.ValueKind == JsonValueKind.True;

    /// <summary>BidderPublic of the sign-up form: the user's last form, else the profile (shipping as billing).</summary>
    static JsonObject SignUpBidder(Store store, User user, Auction auction)
    {
        var f = store.LastSignUp(user);
        var province = Views.LocationName(store, user.ProvinceLocationID);
        var country = Views.LocationName(store, user.CountryLocationID);
        return new JsonObject
        {
            ["ApprovalStatus"] = store.BidderOf(user, auction.AuctionID)?.ApprovalStatus,
            ["Email"] = user.Email,
            ["FName"] = f?.FName ?? user.FName,
            ["LName"] = f?.LName ?? user.LName,
            ["BillingAddress"] = f?.BillingAddress ?? user.Address,
            ["BillingCity"] = f?.BillingCity ?? user.City,
            ["BillingProvinceLocationID"] = f != null ? f.BillingProvinceLocationID : user.ProvinceLocationID,
            ["BillingProvince"] = f != null ? f.BillingProvince : province,
            ["BillingCountryLocationID"] = f != null ? f.BillingCountryLocationID : user.CountryLocationID,
            ["BillingCountry"] = f != null ? f.BillingCountry : country,
            ["BillingPostalCode"] = f?.BillingPostalCode ?? user.PostalCode,
            ["ShippingAddress"] = f?.ShippingAddress ?? user.Address,
            ["ShippingCity"] = f?.ShippingCity ?? user.City,
            ["ShippingProvinceLocationID"] = f != null ? f.ShippingProvinceLocationID : user.ProvinceLocationID,
            ["ShippingProvince"] = f != null ? f.ShippingProvince : province,
            ["ShippingCountryLocationID"] = f != null ? f.ShippingCountryLocationID : user.CountryLocationID,
            ["ShippingCountry"] = f != null ? f.ShippingCountry : country,
            ["ShippingPostalCode"] = f?.ShippingPostalCode ?? user.PostalCode,
            ["CellPhone"] = f?.CellPhone ?? user.CellPhone,
            ["HomePhone"] = f?.HomePhone,
            ["WorkPhone"] = f?.WorkPhone,
            ["IDType"] = f?.IDType,
            ["IDNumber"] = f?.IDNumber,
            ["IDCountryLocationID"] = f?.IDCountryLocationID,
            ["IDCountry"] = f?.IDCountry,
            ["IDProvinceLocationID"] = f?.IDProvinceLocationID,
            ["IDProvince"] = f?.IDProvince,
            ["FFLPALLicense"] = f?.FFLPALLicense,
            ["IsNewBidder"] = !store.KnowsBidder(user, store.Auctioneer(auction.AuctioneerID)),
            ["EnableOutBidNotification"] = f?.EnableOutBidNotification ?? false,
            ["EnableOutbidSmsAlert"] = f?.EnableOutbidSmsAlert ?? false,
            ["EnableAuctionSessionReminder"] = f?.EnableAuctionSessionReminder ?? false,
        };
    }

    /// <summary>AuctionApprovalPublic: the auction's sign-up settings and the user's usable cards.</summary>
    static JsonObject AuctionApprovalView(Store store, User user, Auction auction)
    {
        var r = store.RulesOf(auction);
        var auctioneer = store.Auctioneer(auction.AuctioneerID);
        return new JsonObject
        {
            ["AuctionID"] = auction.AuctionID,
            ["AuctioneerID"] = auctioneer.AuctioneerID,
            ["AuctioneerName"] = auctioneer.Name,
            ["Title"] = auction.Title,
            ["NextSessionID"] = Views.NextSessionID(store, auction),
            ["CurrencyCode"] = auction.CurrencyCode,
            ["EventFee"] = auction.EventFee,
            ["EnableSpendingLimit"] = auction.EnableSpendingLimit,
            ["SignUpRequiresIDNumber"] = r.RequiresIDNumber,
            ["SignUpRequiresBirthDate"] = r.RequiresBirthDate,
            ["SignUpRequiresFFLPAL"] = r.RequiresFFLPAL,
            ["SignUpRequiresFFLPALExpiry"] = r.RequiresFFLPALExpiry,
            ["SignUpFFLMessage"] = r.FFLMessage,
            ["SignUpRequiresPaymentDetails"] = r.RequiresPaymentDetails,
            ["SignUpPaymentDetailsIsOptional"] = r.PaymentDetailsIsOptional,
            ["SignUpAdditionalInstructions"] = r.AdditionalInstructions,
            ["MerchantTypeName"] = auctioneer.MerchantTypeName,
            ["MerchantCurrencyCode"] = auctioneer.MerchantCurrencyCode,
            ["MerchantStatementName"] = auctioneer.MerchantStatementName,
            ["InHouseStatementName"] = auctioneer.MerchantStatementName,
            ["PreferredPaymentMethods"] = new JsonArray(),
            ["RegistrantPaymentMethods"] = new JsonArray(store.CardsOf(user).Where(c => c.AuctioneerID == null || c.AuctioneerID == auctioneer.AuctioneerID)
                                                          .Select(c => (JsonNode)store.CardPublic(c)).ToArray()),
            ["UserIsVIP"] = false,
        };
    }

    /// <summary>The payment code the sign-up form reads for a card the payments rules refuse.</summary>
    static string PaymentCode(string cardError) => cardError switch
    {
        "error-number-blank" or "error-creditcard-invalid" => "payment-number-invalid",
        "error-card-type-unknown" => "payment-type-invalid",
        "error-expiry-month" => "payment-expiry-invalid",
        "error-expiry" => "payment-expiry-expired",
        "error-expiry-soon" => "payment-expiry-expiring",
        _ => "payment-addcard-failed",
    };

    static IResult RefusedWith(string code) => Results.Text(code, "text/plain", statusCode: 400);

    public static void MapBidding(IEndpointRouteBuilder app, Store store)
    {
        var api = Api(app);

        api.MapGet("/auctions/{auctionID:int}/approval", (HttpContext ctx, int auctionID) =>
        {
            lock (store.Sync)
            {
                var user = store.UserFrom(ctx);
                if (user == null) return Results.Unauthorized();
                var auction = store.Auction(auctionID);
                if (auction == null) return Views.NotFound("Auction");
                var bidder = store.BidderOf(user, auctionID);
                return Views.Json(new JsonObject
                {
                    ["Bidder"] = SignUpBidder(store, user, auction),
                    ["ApprovalStatus"] = bidder?.ApprovalStatus,
                    ["AuctionApproval"] = AuctionApprovalView(store, user, auction),
                    ["result"] = Store.ApprovalResult(bidder) ?? "",
                });
            }
        });

        api.MapPut("/auctions/{auctionID:int}/approval", async (HttpContext ctx, int auctionID) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var user = store.UserFrom(ctx);
                if (user == null) return Results.Unauthorized();
                var auction = store.Auction(auctionID);
                if (auction == null) return RefusedWith("invalid-auction");
                var auctioneer = store.Auctioneer(auction.AuctioneerID);
                var minimal = new JsonObject
                {
                    ["AuctionID"] = auction.AuctionID,
                    ["AuctioneerID"] = auctioneer.AuctioneerID,
                    ["AuctioneerName"] = auctioneer.Name,
                    ["Title"] = auction.Title,
                };
                var existing = store.BidderOf(user, auctionID);
                if (existing != null)
                    return Views.Json(new JsonObject { ["Result"] = Store.ApprovalResult(existing), ["AuctionApproval"] = minimal });

                var b = FormPart(a, "Bidder");
                var p = FormPart(a, "PaymentMethod");
                if (b == null) return RefusedWith("invalid-param");
                var form = new SignUp
                {
                    Email = user.Email,
                    FName = FormStr(b, "FName")?.Trim(), LName = FormStr(b, "LName")?.Trim(),
                    BillingAddress = FormStr(b, "BillingAddress")?.Trim(), BillingCity = FormStr(b, "BillingCity")?.Trim(),
                    BillingProvinceLocationID = FormInt(b, "BillingProvinceLocationID"), BillingProvince = FormStr(b, "BillingProvince"),
                    BillingCountryLocationID = FormInt(b, "BillingCountryLocationID"), BillingCountry = FormStr(b, "BillingCountry"),
                    BillingPostalCode = FormStr(b, "BillingPostalCode")?.Trim(),
                    ShippingAddress = FormStr(b, "ShippingAddress")?.Trim(), ShippingCity = FormStr(b, "ShippingCity")?.Trim(),
                    ShippingProvinceLocationID = FormInt(b, "ShippingProvinceLocationID"), ShippingProvince = FormStr(b, "ShippingProvince"),
                    ShippingCountryLocationID = FormInt(b, "ShippingCountryLocationID"), ShippingCountry = FormStr(b, "ShippingCountry"),
                    ShippingPostalCode = FormStr(b, "ShippingPostalCode")?.Trim(),
                    CellPhone = FormStr(b, "CellPhone"), HomePhone = FormStr(b, "HomePhone"), WorkPhone = FormStr(b, "WorkPhone"),
                    IDType = FormStr(b, "IDType"), IDNumber = FormStr(b, "IDNumber")?.Trim(),
                    IDCountryLocationID = FormInt(b, "IDCountryLocationID"), IDCountry = FormStr(b, "IDCountry"),
                    IDProvinceLocationID = FormInt(b, "IDProvinceLocationID"), IDProvince = FormStr(b, "IDProvince"),
                    BirthDate = FormDate(b, "BirthDate"),
                    FFLPALLicense = FormStr(b, "FFLPALLicense")?.Trim(), FFLPALLicenseExpiry = FormDate(b, "FFLPALLicenseExpiry"),
                    SpendingLimit = FormDec(b, "SpendingLimit"),
                    EnableOutBidNotification = FormBool(b, "EnableOutBidNotification"),
                    EnableOutbidSmsAlert = FormBool(b, "EnableOutbidSmsAlert"),
                    EnableAuctionSessionReminder = FormBool(b, "EnableAuctionSessionReminder"),
                };
                var errors = store.SignUpErrors(auction, form);
                if (errors.Count > 0)
                    return Views.Json(new JsonObject { ["error"] = "validation", ["info"] = new JsonArray(errors.Select(e => (JsonNode)e).ToArray()) }, 400);

                var rules = store.RulesOf(auction);
                if (rules.RequiresPaymentDetails)
                {
                    int cardID = FormInt(p, "RegistrantPaymentMethodID") ?? 0;
                    if (cardID > 0)
                    {
                        if (!store.CardsOf(user).Any(c => c.RegistrantPaymentMethodID == cardID)) return RefusedWith("payment-invalid");
                        form.RegistrantPaymentMethodID = cardID;
                    }
                    else if (cardID == 0)
                    {
                        var cvc = FormStr(p, "Cvc") ?? "";
                        if (cvc.Length < 3 || cvc.Length > 4 || !cvc.All(char.IsDigit)) return RefusedWith("payment-cvc-invalid");
                        var card = new Card
                        {
                            AuctioneerID = auction.AuctioneerID,
                            CreditCardNumber = FormStr(p, "CreditCardNumber"),
                            Cvc = cvc,
                            FullName = FormStr(p, "FullName")?.Trim(),
                            ExpiryMonth = FormInt(p, "ExpiryMonth") ?? 0,
                            ExpiryYear = FormInt(p, "ExpiryYear") ?? 0,
                            Address = FormStr(p, "Address")?.Trim(),
                            City = FormStr(p, "City")?.Trim(),
                            PostalCode = FormStr(p, "PostalCode")?.Trim(),
                            Province = FormStr(p, "Province")?.Trim(),
                            Country = FormStr(p, "Country")?.Trim(),
                        };
                        var error = store.AddCard(user, card);
                        if (error != null) return RefusedWith(PaymentCode(error));
                        form.RegistrantPaymentMethodID = card.RegistrantPaymentMethodID;
                    }
                    else if (!rules.PaymentDetailsIsOptional)
                        return RefusedWith("payment-missing");
                }

                var bidder = store.Register(user, auction, form);
                return Views.Json(new JsonObject { ["Result"] = Store.ApprovalResult(bidder), ["AuctionApproval"] = minimal });
            }
        });

        api.MapPut("/bids/max", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var user = store.UserFrom(ctx);
                if (user == null) return Results.Unauthorized();
                var group = a.Int("ItemGroupId") ?? 0;
                var choices = a.All("ChoiceItemIds").Select(v => int.TryParse(v, out var id) ? store.Item(id) : null).Where(i => i != null).ToList();
                var item = choices.FirstOrDefault(i => group == 0 || i.ItemGroupID == group) ?? store.Items.FirstOrDefault(i => i.ItemGroupID == group);
                if (item == null) return RefusedWith("maxbidding-notavailable");
                if (!decimal.TryParse(a.Str("MaxBidAmount"), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) || amount <= 0)
                    return RefusedWith("amount-toolow");

                var error = store.MaxBidError(user, item, amount);
                if (error == "off-increment")
                {
                    var (lower, higher) = store.NearestIncrements(store.AuctionOf(store.SessionOf(item)), amount);
                    return Views.Json(new JsonObject { ["error"] = "amount-offincrement", ["lower"] = lower, ["higher"] = higher }, 400);
                }
                if (error != null) return RefusedWith(error);

                store.PlaceMaxBid(user, item, amount);
                return Views.Json(new JsonObject { ["outbid"] = !store.IsLeader(user, item) });
            }
        });
    }
}

// Stand-in for the auction site's API (which cannot be had): sign-in and the account.
// Refusals the app matches as plain text are sent as text/plain with status 400; the ones it parses
// as JSON as {error, info} (register, change password) or {ErrorMessage} (change username).
// AuthAPI               POST /auth/signin   {User, Pass, SiteId} -> SigninResponse
//   {UniqueId, AuthToken, DisplayName, RefreshPeriodMS, TransferToken}; 401 on an unknown or disabled
//   user or a wrong password. User is the username or the email.
// AuthAPI_ProviderLogin PUT  /auth/provider {SiteId, TransferToken, UserId} -> SigninResponse; 401 unless
//   the transfer token is that user's (each transfer token works once).
// Account               POST /api/account {FName, LName, Email, Username, Password, SiteID} -> "account-unconfirmed"
//                       GET  /api/account -> RegistrantPublic;  PUT /api/account {profile fields} -> 200
// Account_PaswordReset  POST /api/account/password/reset {Email} -> 200 (the reset is recorded)
// Account_ChangeEmail   PUT  /api/account/email {Email, Password}
// Account_ChangePassword PUT /api/account/password {OldPassword, NewPassword}
// Account_ChangeUsername PUT /api/account/username {Username, Password}
// Account_VerifyCellPhone POST /api/account/cellphone {CellPhone} sends a code (User.CellPhoneCode);
//                       PUT {CellPhone, VerificationCode} checks it and marks the phone verified
// Account_DeleteVerification GET /api/account/delete/verification -> {VerificationCode, Sites}
// Account_Delete        DELETE /api/account/delete {VerificationCode} -> 200, the account is gone
// Account_Subscriptions GET /api/account/subscriptions -> RegistrantSiteProfilePublic; PUT {flags given} -> 200
// Everything under /api/account but registering and the password reset needs a signed-in user (401).
using System.Text.Json.Nodes;

namespace caldaZo.ApiServer;

public static partial class ApiEndpoints
{
    public static void MapAccount(IEndpointRouteBuilder app, Store store)
    {
        var api = Api(app);

        app.MapPost("/auth/signin", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var user = store.FindUser(a.Str("User"));
                if (user == null || user.Disabled || user.Password != a.Str("Pass")) return Results.Unauthorized();
                return SigninResponse(store, user);
            }
        });

        app.MapPut("/auth/provider", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var transfer = a.Str("TransferToken");
                if (transfer == null || !store.TransferTokens.TryGetValue(transfer, out var id) || a.Int("UserId") != id || store.User(id) == null)
                    return Results.Unauthorized();
                store.TransferTokens.Remove(transfer);
                return SigninResponse(store, store.User(id));
            }
        });

        api.MapPost("/account", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                string username = a.Str("Username") ?? "", password = a.Str("Password") ?? "", email = a.Str("Email") ?? "";
                var usernameRule = Store.ValidateUsername(username);
                if (usernameRule != "Valid") return Refusal("username-invalid", usernameRule);
                var passwordRule = Store.ValidatePassword(password);
                if (passwordRule != "Valid") return Refusal("password-invalid", passwordRule);
                if (!a.Has("FName") || !a.Has("LName")) return Code("names-invalid");
                if (!Store.IsEmail(email)) return Code("email-invalid");
                var existing = store.FindUser(email);
                if (existing != null) return Code(existing.Disabled ? "account-disabled" : "email-exists");
                if (store.UsernameTaken(username)) return Code("username-exists");
                store.Users.Add(new User
                {
                    RegistrantID = store.NextRegistrantID(),
                    Username = username.Trim(),
                    Password = password,
                    Email = email.Trim(),
                    FName = a.Str("FName").Trim(),
                    LName = a.Str("LName").Trim(),
                });
                return Results.Text("account-unconfirmed", "text/plain");
            }
        });

        api.MapGet("/account", (HttpContext ctx) =>
        {
            lock (store.Sync)
            {
                var u = store.UserFrom(ctx);
                return u == null ? Results.Unauthorized() : Views.Json(RegistrantPublic(store, u));
            }
        });

        api.MapPut("/account", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var u = store.UserFrom(ctx);
                if (u == null) return Results.Unauthorized();
                if (!a.Has("FName") || !a.Has("LName")) return Code("names-invalid");
                var cellPhone = a.Str("CellPhone");
                if (cellPhone != u.CellPhone) u.CellPhoneVerified = false;
                u.CellPhone = cellPhone;
                u.FName = a.Str("FName"); u.LName = a.Str("LName"); u.MName = a.Str("MName");
                u.Salutation = a.Str("Salutation"); u.Suffix = a.Str("Suffix");
                u.HomePhone = a.Str("HomePhone"); u.WorkPhone = a.Str("WorkPhone"); u.Fax = a.Str("Fax");
                u.CompanyName = a.Str("CompanyName"); u.CompanyTaxNumber = a.Str("CompanyTaxNumber");
                u.BillingCareOf = a.Str("BillingCareOf");
                u.CountryLocationID = a.Id("BillingCountryLocationID");
                u.Address = a.Str("BillingAddress"); u.City = a.Str("BillingCity"); u.PostalCode = a.Str("BillingPostalCode");
                u.ProvinceLocationID = a.Id("BillingProvinceLocationID");
                u.ProvinceName = u.ProvinceLocationID == null ? a.Str("BillingProvince") : null;
                u.SameShippingBillingAddress = a.Bool("SameShippingBillingAddress") ?? false;
                u.ShippingAddressType = a.Int("ShippingAddressType") ?? 0;
                u.ShippingCareOf = a.Str("ShippingCareOf");
                u.ShippingCountryLocationID = a.Id("ShippingCountryLocationID");
                u.ShippingAddress = a.Str("ShippingAddress"); u.ShippingCity = a.Str("ShippingCity"); u.ShippingPostalCode = a.Str("ShippingPostalCode");
                u.ShippingProvinceLocationID = a.Id("ShippingProvinceLocationID");
                u.ShippingProvinceName = u.ShippingProvinceLocationID == null ? a.Str("ShippingProvince") : null;
                return Results.Ok();
            }
        });

        api.MapPost("/account/password/reset", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var email = a.Str("Email");
                if (email == null) return Code("email-missing");
                var u = store.Users.FirstOrDefault(x => string.Equals(x.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
                if (u == null) return Code("account-notfound");
                if (u.Disabled) return Code("account-disabled");
                store.PasswordResets.Add(u.Email);
                return Results.Ok();
            }
        });

        api.MapPut("/account/email", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var u = store.UserFrom(ctx);
                if (u == null) return Results.Unauthorized();
                var email = a.Str("Email");
                if (u.Password != a.Str("Password")) return Code("password-wrong");
                if (!Store.IsEmail(email)) return Code("email-invalid");
                if (string.Equals(email.Trim(), u.Email, StringComparison.OrdinalIgnoreCase)) return Code("email-same");
                if (store.EmailTaken(email, u)) return Code("email-exists");
                u.Email = email.Trim();
                return Results.Ok();
            }
        });

        api.MapPut("/account/password", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var u = store.UserFrom(ctx);
                if (u == null) return Results.Unauthorized();
                if (u.Password != a.Str("OldPassword")) return Code("password-wrong");
                var rule = Store.ValidatePassword(a.Str("NewPassword"));
                if (rule != "Valid") return Refusal("password-invalid", rule);
                u.Password = a.Str("NewPassword");
                return Results.Ok();
            }
        });

        api.MapPut("/account/username", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var u = store.UserFrom(ctx);
                if (u == null) return Results.Unauthorized();
                var username = a.Str("Username") ?? "";
                if (u.Password != a.Str("Password")) return UsernameRefusal("account.password-incorrect");
                if (string.Equals(username.Trim(), u.Username, StringComparison.OrdinalIgnoreCase)) return UsernameRefusal("account.username-same");
                if (Store.ValidateUsername(username) != "Valid") return UsernameRefusal("account.username-invalid");
                if (store.UsernameTaken(username, u)) return UsernameRefusal("account.username-inuse");
                u.Username = username.Trim();
                return Results.Ok();
            }
        });

        api.MapPost("/account/cellphone", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var u = store.UserFrom(ctx);
                if (u == null) return Results.Unauthorized();
                var phone = a.Str("CellPhone");
                if (!Store.IsCellPhone(phone)) return Code("cellPhone-invalid");
                u.CellPhoneCode = Store.NewCode();
                u.CellPhoneCodeSentTo = phone.Trim();
                return Results.Ok();
            }
        });

        api.MapPut("/account/cellphone", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var u = store.UserFrom(ctx);
                if (u == null) return Results.Unauthorized();
                if (u.CellPhoneCode == null || a.Str("VerificationCode") != u.CellPhoneCode || a.Str("CellPhone")?.Trim() != u.CellPhoneCodeSentTo)
                    return Code("verificationCode-invalid");
                u.CellPhone = u.CellPhoneCodeSentTo;
                u.CellPhoneVerified = true;
                u.CellPhoneCode = u.CellPhoneCodeSentTo = null;
                return Results.Ok();
            }
        });

        api.MapGet("/account/delete/verification", (HttpContext ctx) =>
        {
            lock (store.Sync)
            {
                var u = store.UserFrom(ctx);
                if (u == null) return Results.Unauthorized();
                u.DeleteCode = Guid.NewGuid().ToString("N");
                return Views.Json(new JsonObject
                {
                    ["VerificationCode"] = u.DeleteCode,
                    ["Sites"] = new JsonArray(new JsonObject { ["SiteID"] = 1, ["SiteName"] = store.SiteName }),
                });
            }
        });

        api.MapDelete("/account/delete", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var u = store.UserFrom(ctx);
                if (u == null) return Results.Unauthorized();
                if (u.DeleteCode == null || a.Str("VerificationCode") != u.DeleteCode) return Code("verificationCode-invalid");
                if (store.HasRecentBids(u)) return Code("bids-exist");
                store.DropTokens(u);
                store.Bookmarks.RemoveAll(b => b.RegistrantID == u.RegistrantID);
                store.ItemNotifications.RemoveAll(b => b.RegistrantID == u.RegistrantID);
                store.Users.Remove(u);
                return Results.Ok();
            }
        });

        api.MapGet("/account/subscriptions", (HttpContext ctx) =>
        {
            lock (store.Sync)
            {
                var u = store.UserFrom(ctx);
                if (u == null) return Results.Unauthorized();
                var profile = new JsonObject { ["SiteID"] = 1, ["SiteName"] = store.SiteName };
                foreach (var p in typeof(SiteProfile).GetProperties()) profile[p.Name] = (bool?)p.GetValue(u.Subscriptions);
                return Views.Json(profile);
            }
        });

        api.MapPut("/account/subscriptions", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var u = store.UserFrom(ctx);
                if (u == null) return Results.Unauthorized();
                foreach (var p in typeof(SiteProfile).GetProperties().Where(p => a.Bool(p.Name) != null))
                    p.SetValue(u.Subscriptions, a.Bool(p.Name));
                return Results.Ok();
            }
        });
    }

    static IResult Code(string code) => Results.Text(code, "text/plain", statusCode: 400);

    static IResult Refusal(string error, string info) => Views.Json(new JsonObject { ["error"] = error, ["info"] = info }, 400);

    static IResult UsernameRefusal(string code) => Views.Json(new JsonObject { ["ErrorMessage"] = code }, 400);

    static IResult SigninResponse(Store store, User user)
    {
        var (token, transfer) = store.SignIn(user);
        return Views.Json(new JsonObject
        {
            ["UniqueId"] = user.RegistrantID,
            ["AuthToken"] = token,
            ["DisplayName"] = user.Username,
            ["RefreshPeriodMS"] = store.TokenLifetimeMS,
            ["TransferToken"] = transfer,
        });
    }

    /// <summary>RegistrantPublic: the account page's profile.</summary>
    static JsonObject RegistrantPublic(Store store, User u) => new JsonObject
    {
        ["RegistrantID"] = u.RegistrantID,
        ["Email"] = u.Email,
        ["Username"] = u.Username,
        ["Salutation"] = u.Salutation,
        ["FName"] = u.FName,
        ["MName"] = u.MName,
        ["LName"] = u.LName,
        ["Suffix"] = u.Suffix,
        ["CellPhone"] = u.CellPhone,
        ["CellPhoneVerified"] = u.CellPhoneVerified,
        ["HomePhone"] = u.HomePhone,
        ["WorkPhone"] = u.WorkPhone,
        ["Fax"] = u.Fax,
        ["CompanyName"] = u.CompanyName,
        ["CompanyTaxNumber"] = u.CompanyTaxNumber,
        ["BillingCareOf"] = u.BillingCareOf,
        ["BillingAddress"] = u.Address,
        ["BillingCity"] = u.City,
        ["BillingProvinceLocationID"] = u.ProvinceLocationID,
        ["BillingProvince"] = Views.LocationName(store, u.ProvinceLocationID) ?? u.ProvinceName,
        ["BillingCountryLocationID"] = u.CountryLocationID,
        ["BillingCountry"] = Views.LocationName(store, u.CountryLocationID),
        ["BillingPostalCode"] = u.PostalCode,
        ["SameShippingBillingAddress"] = u.SameShippingBillingAddress,
        ["ShippingAddressType"] = u.ShippingAddressType,
        ["ShippingCareOf"] = u.ShippingCareOf,
        ["ShippingAddress"] = u.ShippingAddress,
        ["ShippingCity"] = u.ShippingCity,
        ["ShippingProvinceLocationID"] = u.ShippingProvinceLocationID,
        ["ShippingProvince"] = Views.LocationName(store, u.ShippingProvinceLocationID) ?? u.ShippingProvinceName,
        ["ShippingCountryLocationID"] = u.ShippingCountryLocationID,
        ["ShippingCountry"] = Views.LocationName(store, u.ShippingCountryLocationID),
        ["ShippingPostalCode"] = u.ShippingPostalCode,
    };
}

// Stand-in for the auction site's API (which cannot be had): accounts. Signs in with the password
// a user registered (by username or email), issuing a sign-in token that runs out after
// TokenLifetimeMS and a one-time transfer token (for the website and provider sign-in). Keeps the
// profile, the notification settings, the cell phone and delete-account verification codes, and
// the username/password rules the register and change pages report.
using System.Text.RegularExpressions;

namespace caldaZo.ApiServer;

public partial class Store
{
    /// <summary>How long a sign-in token stays usable (SigninResponse.RefreshPeriodMS); tests may shorten it.</summary>
    public double TokenLifetimeMS { get; set; } = 60 * 60 * 1000;

    /// <summary>When each sign-in token runs out (UTC).</summary>
    public Dictionary<string, DateTime> TokenExpires { get; } = new(StringComparer.Ordinal);

    /// <summary>One-time transfer tokens to RegistrantID.</summary>
    public Dictionary<string, int> TransferTokens { get; } = new(StringComparer.Ordinal);

    /// <summary>Emails a password reset was sent to, oldest first.</summary>
    public List<string> PasswordResets { get; } = new();

    /// <summary>The name of the site accounts belong to (delete-account verification lists it).</summary>
    public string SiteName { get; set; } = "Auction Site";

    public static readonly string[] VulgarWords = { "damn", "crap", "shit", "fuck" };

    /// <summary>The user with this username or email (case ignored), or null.</summary>
    public User FindUser(string userOrEmail) =>
        string.IsNullOrWhiteSpace(userOrEmail) ? null : Users.FirstOrDefault(u =>
            string.Equals(u.Username, userOrEmail.Trim(), StringComparison.OrdinalIgnoreCase) ||
            string.Equals(u.Email, userOrEmail.Trim(), StringComparison.OrdinalIgnoreCase));

    public bool TokenExpired(string token) => TokenExpires.TryGetValue(token, out var t) && t <= Now;

    /// <summary>Signs the user in: a new token with its expiry and a new transfer token.</summary>
    public (string Token, string TransferToken) SignIn(User u)
    {
        var token = IssueToken(u);
        TokenExpires[token] = Now.AddMilliseconds(TokenLifetimeMS);
        var transfer = Guid.NewGuid().ToString("N");
        TransferTokens[transfer] = u.RegistrantID;
        return (token, transfer);
    }

    /// <summary>Forgets every token of the user (account deleted).</summary>
    public void DropTokens(User u)
    {
        foreach (var t in Tokens.Where(t => t.Value == u.RegistrantID).Select(t => t.Key).ToList()) { Tokens.Remove(t); TokenExpires.Remove(t); }
        foreach (var t in TransferTokens.Where(t => t.Value == u.RegistrantID).Select(t => t.Key).ToList()) TransferTokens.Remove(t);
    }

    /// <summary>RegisterPage.ResultValidateUsername name: 4 to 20 letters, digits, '-', '.', '_' (never two of those in a row), no vulgar word.</summary>
    public static string ValidateUsername(string username)
    {
        username ??= "";
        if (username.Length < 4) return "TooShort";
        if (username.Length > 20) return "TooLong";
        if (!Regex.IsMatch(username, "^[A-Za-z0-9._-]+$") || Regex.IsMatch(username, "[._-]{2}")) return "Invalid";
        if (VulgarWords.Any(w => username.Contains(w, StringComparison.OrdinalIgnoreCase))) return "Vulgar";
        return "Valid";
    }

    /// <summary>RegisterPage.ResultValidatePassword name: 8 to 20 characters with an uppercase letter, a lowercase letter and a digit.</summary>
    public static string ValidatePassword(string password)
    {
        password ??= "";
        if (password.Length < 8) return "TooShort";
        if (password.Length > 20) return "TooLong";
        if (!password.Any(char.IsUpper) || !password.Any(char.IsLower) || !password.Any(char.IsDigit)) return "NotStrong";
        return "Valid";
    }

    public static bool IsEmail(string email) => email != null && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    public bool EmailTaken(string email, User except = null) =>
        Users.Any(u => u != except && string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));

    public bool UsernameTaken(string username, User except = null) =>
        Users.Any(u => u != except && string.Equals(u.Username, username.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>A cell phone a code can be sent to: 10 to 15 digits once spaces, dashes, brackets, dots and '+' are left out.</summary>
    public static bool IsCellPhone(string phone) => phone != null && Regex.IsMatch(Regex.Replace(phone, @"[\s\-().+]", ""), @"^\d{10,15}$");

    public static string NewCode() => Random.Shared.Next(0, 1000000).ToString("D6");

    /// <summary>When a session's bidding ended: its last lot's close (timed) or the end of the live sale.</summary>
    public DateTime EndedUtc(Session s) =>
        IsTimed(s) ? ItemsOf(s).Select(i => i.EndsUtc ?? s.StartUtc).DefaultIfEmpty(s.StartUtc).Max() : s.StartUtc.AddMinutes(s.DurationMinutes);

    /// <summary>True while the user has max bids in a session still running or ended less than 7 days ago.</summary>
    public bool HasRecentBids(User u) =>
        MaxBids.Where(b => b.RegistrantID == u.RegistrantID)
               .Select(b => Items.FirstOrDefault(i => i.ItemGroupID == b.ItemGroupID))
               .Where(i => i != null).Select(SessionOf)
               .Any(s => !IsConcluded(s) || EndedUtc(s) > Now.AddDays(-7));

    public int NextRegistrantID() => Users.Select(u => u.RegistrantID).DefaultIfEmpty(0).Max() + 1;
}

/// <summary>What an account keeps beyond the fields in Store.cs (billing: Address, City, ProvinceLocationID, CountryLocationID, PostalCode).</summary>
public partial class User
{
    public bool Disabled { get; set; }
    public string Salutation { get; set; }
    public string MName { get; set; }
    public string Suffix { get; set; }
    public string HomePhone { get; set; }
    public string WorkPhone { get; set; }
    public string Fax { get; set; }
    public bool CellPhoneVerified { get; set; }
    public string CompanyName { get; set; }
    public string CompanyTaxNumber { get; set; }
    public string BillingCareOf { get; set; }
    /// <summary>Billing province typed in (a country without states in Locations).</summary>
    public string ProvinceName { get; set; }
    public bool SameShippingBillingAddress { get; set; } = true;
    public int ShippingAddressType { get; set; }
    public string ShippingCareOf { get; set; }
    public string ShippingAddress { get; set; }
    public string ShippingCity { get; set; }
    public int? ShippingProvinceLocationID { get; set; }
    public string ShippingProvinceName { get; set; }
    public int? ShippingCountryLocationID { get; set; }
    public string ShippingPostalCode { get; set; }
    public SiteProfile Subscriptions { get; set; } = new();
    /// <summary>The last code sent to a cell phone, and the number it was sent to.</summary>
    public string CellPhoneCode { get; set; }
    public string CellPhoneCodeSentTo { get; set; }
    /// <summary>The code the delete-account page must send back.</summary>
    public string DeleteCode { get; set; }
}

/// <summary>RegistrantSiteProfilePublic: the notification settings; the push ones stay null until first set.</summary>
public class SiteProfile
{
    public bool? EnableMassEmail { get; set; } = false;
    public bool? EnableNewsletter { get; set; } = false;
    public bool? EnableAuctionSessionReminder { get; set; } = false;
    public bool? EnableMyAgent { get; set; } = false;
    public bool? EnableOutBidSmsAlert { get; set; } = false;
    public bool? EnableOutBidNotification { get; set; } = false;
    public bool? EnableItemNotificationSMS { get; set; } = false;
    public bool? EnableItemNotificationEmail { get; set; } = false;
    public bool? EnableWonItemNotification { get; set; } = false;
    public bool? EnableOutbidPushNotification { get; set; }
    public bool? EnableItemSubscriptionPushNotification { get; set; }
    public bool? EnableAuctionSessionPushNotificationReminder { get; set; }
    public bool? EnableSessionPublishedPushNotificationReminder { get; set; }
    public bool? EnableFirstItemAddedPushNotificationReminder { get; set; }
}

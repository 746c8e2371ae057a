// Stand-in for the auction site's API (which cannot be had): the store's saved payment cards,
// the questions sent to auctioneers and to support, and the push-notification devices of the
// signed-in users. Cards may be seeded in data.json ("Cards", with the full number); the rules
// of a new card are in CardError, the view the app reads (RegistrantPaymentMethodPublic) in
// CardPublic, so any endpoint that takes or lists a user's cards can use them. Callers hold Sync.
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace caldaZo.ApiServer;

public partial class Store
{
    public List<Card> Cards { get; set; } = new();
    public List<Question> Questions { get; set; } = new();
    public List<Device> Devices { get; set; } = new();

    public IEnumerable<Card> CardsOf(User u) =>
        Cards.Where(c => c.RegistrantID == u.RegistrantID).OrderBy(c => c.RegistrantPaymentMethodID);

    /// <summary>The card type of a number, by its leading digits: Visa, MasterCard, American Express, Discover or Unknown.</summary>
    public static string CardType(string digits)
    {
        if (digits.StartsWith("4")) return "Visa";
        if (System.Text.RegularExpressions.Regex.IsMatch(digits, "^(5[1-5]|2[2-7])")) return "MasterCard";
        if (System.Text.RegularExpressions.Regex.IsMatch(digits, "^3[47]")) return "American Express";
        if (System.Text.RegularExpressions.Regex.IsMatch(digits, "^(6011|65|64[4-9])")) return "Discover";
        return "Unknown";
    }

    static bool Luhn(string digits)
    {
        int sum = 0;
        for (int i = 0; i < digits.Length; i++)
        {
            int d = digits[digits.Length - 1 - i] - '0';
            if (i % 2 == 1) { d *= 2; if (d > 9) d -= 9; }
            sum += d;
        }
        return sum % 10 == 0;
    }

    /// <summary>
    /// Why a new card is refused, as the error code the app reads from the body, or null when it
    /// is accepted. A two-digit ExpiryYear counts from 2000. Fills in the card's type from its number.
    /// </summary>
    public string CardError(Card c)
    {
        var digits = new string((c.CreditCardNumber ?? "").Where(char.IsDigit).ToArray());
        if (digits.Length == 0) return "error-number-blank";
        c.PaymentMethodName = CardType(digits);
        if (c.PaymentMethodName == "Unknown") return "error-card-type-unknown";
        if (digits.Length < 13 || digits.Length > 19 || !Luhn(digits)) return "error-creditcard-invalid";
        c.CreditCardNumber = digits;
        if (string.IsNullOrWhiteSpace(c.FullName)) return "error-name-blank";
        if (c.FullName.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length < 2) return "error-name-not-two-words";
        if (string.IsNullOrWhiteSpace(c.Address)) return "error-address-blank";
        if (c.Address.Trim().Length >= 30) return "error-address-long";
        if (string.IsNullOrWhiteSpace(c.City)) return "error-city-blank";
        if (string.IsNullOrWhiteSpace(c.Province)) return "State/Province cannot be empty.";
        if (string.IsNullOrWhiteSpace(c.PostalCode)) return "error-postal-blank";
        if (c.ExpiryMonth < 1 || c.ExpiryMonth > 12) return "error-expiry-month";
        if (c.ExpiryYear < 100) c.ExpiryYear += 2000;
        var now = Now;
        int months = (c.ExpiryYear - now.Year) * 12 + c.ExpiryMonth - now.Month;
        if (months < 0) return "error-expiry";
        if (months == 0) return "error-expiry-soon";
        return null;
    }

    /// <summary>Checks a new card (CardError) and, when accepted, keeps it for the user; returns the error code or null.</summary>
    public string AddCard(User u, Card c)
    {
        var error = CardError(c);
        if (error != null) return error;
        c.RegistrantID = u.RegistrantID;
        c.RegistrantPaymentMethodID = Cards.Select(x => x.RegistrantPaymentMethodID).DefaultIfEmpty(0).Max() + 1;
        Cards.Add(c);
        return null;
    }

    /// <summary>RegistrantPaymentMethodPublic: a saved card as the app shows it, the number masked.</summary>
    public JsonObject CardPublic(Card c)
    {
        var auctioneer = c.AuctioneerID == null ? null : Auctioneer(c.AuctioneerID.Value);
        return new JsonObject
        {
            ["RegistrantPaymentMethodID"] = c.RegistrantPaymentMethodID,
            ["CreditCardNumber"] = "XXXX-XXXX-XXXX-" + c.CreditCardNumber.Substring(c.CreditCardNumber.Length - 4),
            ["FullName"] = c.FullName,
            ["ExpiryMonth"] = c.ExpiryMonth,
            ["ExpiryYear"] = c.ExpiryYear,
            ["Address"] = c.Address,
            ["City"] = c.City,
            ["PostalCode"] = c.PostalCode,
            ["Province"] = c.Province,
            ["Country"] = c.Country,
            ["PaymentMethodName"] = c.PaymentMethodName,
            ["AuctioneerName"] = auctioneer?.Name ?? "",
            ["Merchant"] = auctioneer != null ? auctioneer.MerchantTypeName
                : string.Join(", ", Auctioneers.Select(a => a.MerchantTypeName).Distinct()),
        };
    }
}

public class Card
{
    public int RegistrantPaymentMethodID { get; set; }
    public int RegistrantID { get; set; }
    /// <summary>The auctioneer the card was given for; null: any auctioneer.</summary>
    public int? AuctioneerID { get; set; }
    public string PaymentMethodName { get; set; }
    public string CreditCardNumber { get; set; }
    public string Cvc { get; set; }
    public string FullName { get; set; }
    public int ExpiryMonth { get; set; }
    public int ExpiryYear { get; set; }
    public string Address { get; set; }
    public string City { get; set; }
    public string PostalCode { get; set; }
    public string Province { get; set; }
    public string Country { get; set; }
}

public class Question
{
    /// <summary>"auctioneer" or "support".</summary>
    public string To { get; set; }
    /// <summary>The signed-in sender, or null.</summary>
    public int? RegistrantID { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string Message { get; set; }
    public int? AuctioneerID { get; set; }
    public int? AuctionID { get; set; }
    public int? SessionID { get; set; }
    public int? ItemID { get; set; }
    [JsonIgnore] public DateTime SentUtc { get; set; }
}

public class Device
{
    public int RegistrantID { get; set; }
    public string Token { get; set; }
    public string Name { get; set; }
}

// Stand-in for the auction site's API (which cannot be had): the signed-in user's saved cards.
// Payments GET    /api/payments -> { PaymentMethods: [RegistrantPaymentMethodPublic] }
// Payments POST   /api/payments   args PaymentMethodName, CreditCardNumber, ExpiryMonth, ExpiryYear,
//   Cvc, FullName, Address, City, PostalCode, Province, Country (AuctioneerID, when the card is
//   given for one auctioneer) -> RegistrantPaymentMethodPublic; a refused card answers 400 with
//   the error code as plain text (Store.CardError)
// Payments DELETE /api/payments   args RegistrantPaymentMethodID -> 200 (404 if the user has no such card)
// Each answers 401 when no one is signed in.
using System.Text.Json.Nodes;

namespace caldaZo.ApiServer;

public static partial class ApiEndpoints
{
    public static void MapPayments(IEndpointRouteBuilder app, Store store)
    {
        var api = Api(app);

        api.MapGet("/payments", (HttpContext ctx) =>
        {
            lock (store.Sync)
            {
                var user = store.UserFrom(ctx);
                if (user == null) return Results.Unauthorized();
                return Views.Json(new JsonObject
                {
                    ["PaymentMethods"] = new JsonArray(store.CardsOf(user).Select(c => (JsonNode)store.CardPublic(c)).ToArray()),
                });
            }
        });

        api.MapPost("/payments", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var user = store.UserFrom(ctx);
                if (user == null) return Results.Unauthorized();
                var card = new Card
                {
                    AuctioneerID = a.Id("AuctioneerID"),
                    CreditCardNumber = a.Str("CreditCardNumber"),
                    Cvc = a.Str("Cvc"),
                    FullName = a.Str("FullName")?.Trim(),
                    ExpiryMonth = a.Int("ExpiryMonth") ?? 0,
                    ExpiryYear = a.Int("ExpiryYear") ?? 0,
                    Address = a.Str("Address")?.Trim(),
                    City = a.Str("City")?.Trim(),
                    PostalCode = a.Str("PostalCode")?.Trim(),
                    Province = a.Str("Province")?.Trim(),
                    Country = a.Str("Country")?.Trim(),
                };
                var error = store.AddCard(user, card);
                if (error != null) return Results.Text(error, "text/plain", statusCode: 400);
                return Views.Json(store.CardPublic(card));
            }
        });

        api.MapDelete("/payments", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var user = store.UserFrom(ctx);
                if (user == null) return Results.Unauthorized();
                var card = store.CardsOf(user).FirstOrDefault(c => c.RegistrantPaymentMethodID == a.Int("RegistrantPaymentMethodID"));
                if (card == null) return Views.NotFound("Card");
                store.Cards.Remove(card);
                return Results.Ok();
            }
        });
    }
}

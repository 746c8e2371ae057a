// Stand-in for the auction site's API (which cannot be had): questions to an auctioneer and to
// technical support, kept in Store.Questions with the signed-in sender (if any) and what they ask about.
// Questions_Auctioneer POST /api/questions/auctioneer  args Name, Email, Phone, Message, AuctioneerId
//   (AuctionId, SessionId, ItemId) -> 200; 404 for an unknown auctioneer
// Questions_Support    POST /api/questions/support     args Name, Email, Phone, Message -> 200
// A refused question answers 400 with the error code as plain text: name-missing,
// email-missing, email-invalid, message-missing.
namespace caldaZo.ApiServer;

public static partial class ApiEndpoints
{
    static string QuestionError(Args a)
    {
        if (!a.Has("Name")) return "name-missing";
        if (!a.Has("Email")) return "email-missing";
        if (!System.Text.RegularExpressions.Regex.IsMatch(a.Str("Email").Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return "email-invalid";
        if (!a.Has("Message")) return "message-missing";
        return null;
    }

    static Question NewQuestion(Store store, HttpContext ctx, Args a, string to) => new Question
    {
        To = to,
        RegistrantID = store.UserFrom(ctx)?.RegistrantID,
        Name = a.Str("Name").Trim(),
        Email = a.Str("Email").Trim(),
        Phone = a.Str("Phone")?.Trim(),
        Message = a.Str("Message").Trim(),
        SentUtc = store.Now,
    };

    public static void MapQuestions(IEndpointRouteBuilder app, Store store)
    {
        var api = Api(app);

        api.MapPost("/questions/auctioneer", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var error = QuestionError(a);
                if (error != null) return Results.Text(error, "text/plain", statusCode: 400);
                var auctioneer = store.Auctioneer(a.Int("AuctioneerId") ?? 0);
                if (auctioneer == null) return Views.NotFound("Auctioneer");
                var q = NewQuestion(store, ctx, a, "auctioneer");
                q.AuctioneerID = auctioneer.AuctioneerID;
                q.AuctionID = a.Id("AuctionId");
                q.SessionID = a.Id("SessionId");
                q.ItemID = a.Id("ItemId");
                store.Questions.Add(q);
                return Results.Ok();
            }
        });

        api.MapPost("/questions/support", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var error = QuestionError(a);
                if (error != null) return Results.Text(error, "text/plain", statusCode: 400);
                store.Questions.Add(NewQuestion(store, ctx, a, "support"));
                return Results.Ok();
            }
        });
    }
}

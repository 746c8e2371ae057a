// Stand-in for the auction site's API (which cannot be had): the phone's push token, stored for
// the signed-in user so notifications reach that device.
// Subscriptions_StoreDeviceID PUT /api/subscriptions/device  args TargetToken, TargetName -> 200
//   (400 without a token, 401 when no one is signed in). A token moves to the user who stores it last.
namespace caldaZo.ApiServer;

public static partial class ApiEndpoints
{
    public static void MapDevices(IEndpointRouteBuilder app, Store store)
    {
        Api(app).MapPut("/subscriptions/device", async (HttpContext ctx) =>
        {
            var a = await Args.ReadAsync(ctx);
            lock (store.Sync)
            {
                var user = store.UserFrom(ctx);
                if (user == null) return Results.Unauthorized();
                var token = a.Str("TargetToken");
                if (token == null) return Results.BadRequest();
                store.Devices.RemoveAll(d => d.Token == token);
                store.Devices.Add(new Device { RegistrantID = user.RegistrantID, Token = token, Name = a.Str("TargetName") });
                return Results.Ok();
            }
        });
    }
}

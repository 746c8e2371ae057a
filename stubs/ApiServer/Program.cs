// Stand-in for the auction site's API (which cannot be had).
// Start: dotnet run --project stubs/ApiServer [-- --urls http://127.0.0.1:PORT]
// Binds ApiServer:Url from appsettings.json (http://127.0.0.1:5088) unless --urls is given.
var app = caldaZo.ApiServer.ApiServerHost.Start(args: args);
Console.WriteLine("API stand-in listening on " + caldaZo.ApiServer.ApiServerHost.Address(app));
app.WaitForShutdown();

// Stand-in for the manga sites the Core adapters read, not the real sites.
// dotnet run --project stubs/FentaVex.Sites -- --urls http://127.0.0.1:5080
using FentaVex.Sites;

var url = SitesServer.DefaultUrl;
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--urls" && i + 1 < args.Length)
    {
        url = args[i + 1];
    }
    else if (args[i].StartsWith("--urls="))
    {
        url = args[i]["--urls=".Length..];
    }
}

await using var server = await SitesServer.StartAsync(url);
Console.WriteLine($"Sites stand-in listening on {server.BaseUrl} (routes: /<site host>/<path>)");
await server.WaitForShutdownAsync();

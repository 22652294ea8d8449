// Stand-in for the TorvoNex licence/portal web server, for local runs and tests only.
// Binds 127.0.0.1 only. Every licence call is refused: login (403 with a message), heartbeat
// and the HWID API; it never issues a ticket. The update feed is served for real from the folder
// named on the command line: the newest "<name>-<version>.zip" found there is announced at
// /api/releases/latest and downloadable under /releases/<file>.
// Usage: dotnet run --project stubs/PortalServer -- <releasesDir> [port]   (port defaults to 5080)
using System.Text.RegularExpressions;

if (args.Length < 1 || !Directory.Exists(args[0]))
{
    Console.Error.WriteLine("usage: PortalServer <releasesDir> [port]");
    return 2;
}
var releasesDir = Path.GetFullPath(args[0]);
var port = args.Length > 1 ? int.Parse(args[1]) : 5080;

var app = WebApplication.CreateBuilder().Build();
app.Urls.Add($"http://127.0.0.1:{port}");

const string Refusal = "Refused: this is the local portal stand-in, it grants no licence.";
app.MapPost("/api/login", () => Results.Json(new { success = false, message = Refusal }, statusCode: 403));
app.MapPost("/api/heartbeat", () => Results.Json(new { valid = false, message = Refusal }, statusCode: 403));
app.MapMethods("/api/hwid", ["GET", "POST"], () => Results.Json(new { message = Refusal }, statusCode: 403));

app.MapGet("/api/releases/latest", () =>
{
    var newest = Directory.GetFiles(releasesDir, "*.zip")
        .Select(f => (File: Path.GetFileName(f), Match: Regex.Match(Path.GetFileNameWithoutExtension(f), @"(\d+(\.\d+){1,3})$")))
        .Where(r => r.Match.Success)
        .Select(r => (r.File, Version: Version.Parse(r.Match.Value)))
        .OrderByDescending(r => r.Version)
        .FirstOrDefault();
    return newest.File == null
        ? Results.NotFound(new { message = "No release in " + releasesDir })
        : Results.Json(new { version = newest.Version.ToString(), url = "/releases/" + Uri.EscapeDataString(newest.File) });
});
app.MapGet("/releases/{file}", (string file) =>
{
    var path = Path.Combine(releasesDir, Path.GetFileName(file));
    return File.Exists(path) ? Results.File(path, "application/zip", Path.GetFileName(path)) : Results.NotFound();
});

app.Run();
return 0;

// Stand-in for the WordPress site and its services: the wp-admin page that loads TelteTix, the plugin
// files and images, the WordPress page store (WpPost.php), the file-blob store (FileBlob.php), the mail
// service (SendMail.php, writing MIME files to <data>/outbox/) and image data URLs (DataUrl.php).
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticFiles;

var builder = WebApplication.CreateBuilder(args);
var cfg = builder.Configuration;
var root = Path.GetFullPath(cfg["Root"] ?? FindRoot(builder.Environment.ContentRootPath) ?? FindRoot(AppContext.BaseDirectory)
    ?? throw new Exception("repository root not found; pass --Root"));
var data = Path.GetFullPath(cfg["Data"] ?? Path.Combine(root, "stubs/WpHost/data"));
var password = cfg["BlobPassword"] ?? "<file-blob-password>";
var port = int.Parse(cfg["Port"] ?? "8080");

builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.ClearProviders().SetMinimumLevel(LogLevel.Warning)
    .AddConsole(o => o.LogToStandardErrorThreshold = LogLevel.Trace);
builder.Services.Configure<FormOptions>(o => o.ValueLengthLimit = int.MaxValue);
var app = builder.Build();

// A fresh copy of the tracked seed on every start.
var seed = Path.Combine(root, "stubs/WpHost/seed");
foreach (var f in Directory.EnumerateFiles(seed, "*", SearchOption.AllDirectories))
{
    var to = Path.Combine(data, Path.GetRelativePath(seed, f));
    Directory.CreateDirectory(Path.GetDirectoryName(to)!);
    File.Copy(f, to, true);
}

// Host URL -> file of the repository: folders end with "/".
var mounts = new Dictionary<string, string>
{
    ["/node_modules/"] = "node_modules",
    ["/stubs/tinymce/"] = "stubs/tinymce",
    ["/stubs/ScriptSharp/ss.js"] = "stubs/ScriptSharp/ss.js",
    ["/bin/TelteTix.js"] = "bin/TelteTix.js",
    ["/wp-content/plugins/nsb/css/token-input-facebook.css"] = "node_modules/jquery-tokeninput/styles/token-input-facebook.css",
};
// Blank 1x1 placeholders for the plugin images the host lacks.
var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR42mNgAAIAAAUAAen63NgAAAAASUVORK5CYII=");
var gif = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");
var jpg = Convert.FromBase64String(
    "/9j/4AAQSkZJRgABAQEASABIAAD/2wBDAP//////////////////////////////////////////////////////////////////////////////////////" +
    "wgALCAABAAEBAREA/8QAFBABAAAAAAAAAAAAAAAAAAAAAP/aAAgBAQABPxA=");
var placeholders = new Dictionary<string, (byte[], string)>
{
    [".png"] = (png, "image/png"), [".gif"] = (gif, "image/gif"), [".jpg"] = (jpg, "image/jpeg"), [".jpeg"] = (jpg, "image/jpeg"),
};
var types = new FileExtensionContentTypeProvider();

(byte[] Bytes, string Type)? HostFile(string path)
{
    foreach (var (url, rel) in mounts)
    {
        if (!(url.EndsWith('/') ? path.StartsWith(url) : path == url)) continue;
        var file = url.EndsWith('/') ? Inside(Path.Combine(root, rel), path[url.Length..]) : Path.Combine(root, rel);
        if (File.Exists(file))
            return (File.ReadAllBytes(file), types.TryGetContentType(file, out var t) ? t : "application/octet-stream");
    }
    // An image path under /wp-content/ that no mount supplies gets the blank placeholder for its
    // extension. WordPress would answer a request for a missing file with a 404 instead.
    if (path.StartsWith("/wp-content/") && placeholders.TryGetValue(Path.GetExtension(path).ToLowerInvariant(), out var p)) return p;
    return null;
}

// A path below dir; anything that leaves it is refused.
string Inside(string dir, string rel)
{
    var full = Path.GetFullPath(Path.Combine(dir, rel));
    if (rel.Contains("..") || !full.StartsWith(Path.GetFullPath(dir).TrimEnd('/') + "/")) throw new Status(400, "path outside: " + rel);
    return full;
}

// Written beside the file and moved over it, so a read at the same moment never sees it half written.
static async Task WriteWhole(string file, string text)
{
    var tmp = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
    await File.WriteAllTextAsync(tmp, text);
    File.Move(tmp, file, true);
}

async Task<JsonElement> ReadData(HttpRequest r)
{
    string? s = r.HasFormContentType ? (await r.ReadFormAsync())["Data"].FirstOrDefault() : null;
    s ??= r.Query["Data"].FirstOrDefault() ?? throw new Status(400, "no Data field");
    return JsonDocument.Parse(s).RootElement;
}

string? Str(JsonElement e, string name) =>
    e.TryGetProperty(name, out var v) ? v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? null : v.GetRawText() : null;

app.Use(async (ctx, next) =>
{
    try { await next(); }
    catch (Exception e) when (!ctx.Response.HasStarted)
    {
        ctx.Response.StatusCode = e is Status s ? s.Code : 400;
        Console.Error.WriteLine($"WpHost: {ctx.Response.StatusCode} {ctx.Request.Path}: {e.Message}");
        await ctx.Response.WriteAsync(e.Message);
    }
});

// Any visitor gets this page without logging in, unlike WordPress, whose wp-admin pages send a
// visitor who is not logged in to the login page. Any page value other than teltetix gets a plain
// 404 here.
app.MapGet("/wp-admin/admin.php", (string? page) => page != "teltetix" ? Results.NotFound() : Results.Content("""
    <!DOCTYPE html>
    <html><head><meta charset="utf-8"><title>TelteTix</title>
    <link rel="stylesheet" href="/node_modules/jquery-ui/themes/base/jquery-ui.css">
    </head><body class="wp-admin">
    <div id="TelteTixWrapper"></div>
    <script src="/node_modules/jquery/tmp/jquery.js"></script>
    <script>window.require = function () { return window.jQuery; };</script>
    <script src="/node_modules/jquery-ui/jquery-ui.js"></script>
    <script src="/node_modules/tinymce/tinymce.min.js"></script>
    <script src="/stubs/tinymce/tinymce3.js"></script>
    <script src="/node_modules/jquery-tokeninput/src/jquery.tokeninput.js"></script>
    <script src="/stubs/ScriptSharp/ss.js"></script>
    <script src="/bin/TelteTix.js"></script>
    </body></html>
    """, "text/html; charset=utf-8"));

const string App = "/wp-content/plugins/nsb/app/";

// WordPress pages: <data>/pages/<name>.html
app.MapMethods(App + "WpPost.php", ["GET", "POST"], async (HttpRequest r) =>
{
    var d = await ReadData(r);
    var pages = Path.Combine(data, "pages");
    if (d.TryGetProperty("getPageList", out _))
        return Results.Json(Directory.GetFiles(pages, "*.html").Select(Path.GetFileNameWithoutExtension).Order(StringComparer.Ordinal)
            .Select(n => new { title = n, value = "/" + n + "/" }));
    if (Str(d, "put") is string put)
    {
        var content = Str(d, "content") ?? "";
        await WriteWhole(Inside(pages, put + ".html"), content);
        return Results.Json(new { content });
    }
    var file = Inside(pages, (Str(d, "get") ?? throw new Status(400, "no get/put/getPageList")) + ".html");
    return File.Exists(file) ? Results.Json(new { content = await File.ReadAllTextAsync(file) }) : Results.NotFound();
});

// File blobs: <data>/<partitionKey>/<rowKey>.json|.txt
app.MapMethods(App + "FileBlob.php", ["GET", "POST"], async (HttpRequest r) =>
{
    var d = await ReadData(r);
    if (Str(d, "password") != password) return Results.StatusCode(403);
    var json = Str(d, "type") != "text";
    var file = Inside(data, Path.Combine(Str(d, "partitionKey") ?? "", Str(d, "rowKey") + (json ? ".json" : ".txt")));
    switch (Str(d, "op"))
    {
        case "retrieve":
            return File.Exists(file)
                ? Results.Text(await File.ReadAllTextAsync(file), json ? "application/json; charset=utf-8" : "text/plain; charset=utf-8")
                : Results.NotFound();
        case "store":
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            await WriteWhole(file, Str(d, "content") ?? "");
            return Results.Json(new { ok = true });
        default: throw new Status(400, "bad op");
    }
});

// Mail: one MIME file per message under <data>/outbox/
app.MapPost(App + "SendMail.php", async (HttpRequest r) =>
{
    var d = await ReadData(r);
    var to = Str(d, "to") ?? "";
    var list = d.TryGetProperty("toAll", out var all) && all.ValueKind == JsonValueKind.True
        ? (await File.ReadAllLinesAsync(Inside(data, Str(d, "recipients") ?? throw new Status(400, "no recipients"))))
            .Select(l => l.Trim().TrimEnd(';').Trim()).Where(l => l != "").ToArray()
        : [to];
    var outbox = Path.Combine(data, "outbox");
    Directory.CreateDirectory(outbox);
    var parts = d.TryGetProperty("parts", out var ps) && ps.ValueKind == JsonValueKind.Array ? ps.EnumerateArray().ToArray() : [];
    var n = 0;
    foreach (var addr in list)
    {
        var boundary = "=_TelteTix_" + Guid.NewGuid().ToString("N");
        var m = new StringBuilder();
        void Line(string s) => m.Append(s).Append("\r\n");
        Line("From: " + Header(Str(d, "from") ?? ""));
        Line("To: " + Header(addr));
        Line("Subject: " + Header(Str(d, "subject") ?? ""));
        Line("Date: " + DateTime.UtcNow.ToString("r"));
        Line("MIME-Version: 1.0");
        Line($"Content-Type: multipart/related; boundary=\"{boundary}\"; type=\"text/html\"");
        Line("");
        Line("--" + boundary);
        Line("Content-Type: text/html; charset=utf-8");
        Line("Content-Transfer-Encoding: base64");
        Line("");
        Line(Convert.ToBase64String(Encoding.UTF8.GetBytes(Str(d, "content") ?? ""), Base64FormattingOptions.InsertLineBreaks));
        foreach (var p in parts)
        {
            var name = Str(p, "fileName");
            Line("--" + boundary);
            Line($"Content-Type: {Str(p, "type")}; name=\"{name}\"");
            Line("Content-Transfer-Encoding: base64");
            Line($"Content-ID: <{Str(p, "cid")}>");
            Line($"Content-Disposition: inline; filename=\"{name}\"");
            Line("");
            Line(Convert.ToBase64String(Convert.FromBase64String(Str(p, "base64") ?? ""), Base64FormattingOptions.InsertLineBreaks));
        }
        Line("--" + boundary + "--");
        var bare = addr.Contains('<') ? addr[(addr.LastIndexOf('<') + 1)..].TrimEnd('>', ' ') : addr;
        var safe = new string(bare.Select(c => char.IsAsciiLetterOrDigit(c) || "@._+-".Contains(c) ? c : '_').ToArray());
        await File.WriteAllTextAsync(Path.Combine(outbox, $"{DateTime.Now:yyyyMMdd-HHmmss-fff}-{++n}-{safe}.eml"), m.ToString());
    }
    return Results.Json(new { sent = n });
});

// Image data URLs, read from this host's own files by the URL's path.
app.MapPost(App + "DataUrl.php", async (HttpRequest r) =>
{
    var d = await ReadData(r);
    var url = Str(d, "url") ?? "";
    var path = Uri.UnescapeDataString(Uri.TryCreate(url, UriKind.Absolute, out var u) && u.Scheme.StartsWith("http") ? u.AbsolutePath : url.Split('?', '#')[0]);
    // A missing image, wherever its path points, is the blank placeholder of its kind.
    return (HostFile(path) ?? (placeholders.TryGetValue(Path.GetExtension(path).ToLowerInvariant(), out var p) ? p : null)) is { } f
        ? Results.Text($"data:{Str(d, "type") ?? f.Type};base64,{Convert.ToBase64String(f.Bytes)}", "text/plain")
        : Results.NotFound();
});

app.MapGet("/favicon.ico", () => Results.NoContent()); // no "404" console error on every page
app.MapGet("/{**path}", (HttpRequest r) =>
    HostFile(r.Path.Value ?? "") is { } f ? Results.Bytes(f.Bytes, f.Type) : Results.NotFound());

await app.StartAsync();
var bound = new System.Uri(app.Urls.First()).Port;
Console.WriteLine($"TelteTix admin page: http://127.0.0.1:{bound}/wp-admin/admin.php?page=teltetix");
await app.WaitForShutdownAsync();

static string? FindRoot(string dir)
{
    for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
        if (Directory.Exists(Path.Combine(d.FullName, "stubs/WpHost/seed"))) return d.FullName;
    return null;
}

// A header value in RFC 2047 form when it is not plain ASCII.
static string Header(string s) => s.All(char.IsAscii) ? s : "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(s)) + "?=";

class Status(int code, string message) : Exception(message) { public int Code = code; }

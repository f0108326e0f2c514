// Stand-in for the manga sites the Core adapters read, not the real sites: the web server.
// The first path segment names the site's host ("/manganato.com/genre-all?type=newest"); the
// rest is that site's own path, answered from the catalogue.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace FentaVex.Sites;

public sealed class SitesServer : IAsyncDisposable
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    private readonly WebApplication _app;

    private SitesServer(WebApplication app, string baseUrl)
    {
        _app = app;
        BaseUrl = baseUrl;
    }

    /// <summary>The address it listens on, such as "http://127.0.0.1:5080" (no trailing slash).</summary>
    public string BaseUrl { get; }

    /// <summary>
    /// Starts listening on a loopback address; port 0 picks a free port, read back in BaseUrl.
    /// </summary>
    public static async Task<SitesServer> StartAsync(string url = "http://127.0.0.1:0")
    {
        if (!new Uri(url).IsLoopback)
        {
            throw new ArgumentException($"The sites stand-in listens on loopback only, not {url}.", nameof(url));
        }
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        var router = new Router(Catalogue.Load());
        app.Run(router.HandleAsync);
        await app.StartAsync();
        return new SitesServer(app, app.Urls.First().TrimEnd('/'));
    }

    public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}

internal sealed class Router(Catalogue catalogue)
{
    private readonly Dictionary<string, Site> _sites = new Site[]
    {
        new MangaNatoSite(catalogue), new MangaKakalotSite(catalogue), new ReadComicOnlineSite(catalogue),
        new NetTruyenSite(catalogue), new TruyenVNSite(catalogue), new MangaReaderSite(catalogue)
    }.ToDictionary(s => s.Host, StringComparer.OrdinalIgnoreCase);

    public async Task HandleAsync(HttpContext context)
    {
        var segments = (context.Request.Path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length == 0 || !_sites.TryGetValue(segments[0], out var site))
        {
            context.Response.StatusCode = 404;
            return;
        }
        var path = segments[1..];
        if (path is ["img", ..])
        {
            var image = Image(path);
            if (image == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentType = "image/png";
            await context.Response.Body.WriteAsync(image);
            return;
        }

        var html = site.Render(new SiteRequest(path, context.Request.Query));
        if (html == null)
        {
            context.Response.StatusCode = 404;
            await context.Response.WriteAsync("Not found");
            return;
        }
        // A small session cookie a site, so the app's cookie container has something to keep.
        if (!context.Request.Cookies.ContainsKey("session"))
        {
            context.Response.Cookies.Append("session", Guid.NewGuid().ToString("N")[..12],
                new CookieOptions { Path = "/" + segments[0], HttpOnly = true });
        }
        context.Response.ContentType = "text/html; charset=utf-8";
        await context.Response.WriteAsync(html);
    }

    /// <summary>"img/&lt;slug&gt;/cover.png" or "img/&lt;slug&gt;/&lt;chapter&gt;/&lt;page&gt;.png".</summary>
    private byte[] Image(string[] path)
    {
        var title = path.Length > 1 ? catalogue.Find(path[1]) : null;
        return path switch
        {
            [_, _, "cover.png"] when title != null => Png.Page(title.Slug, 0, 0),
            [_, _, var ch, var file] when title != null && int.TryParse(ch, out var n) && title.HasChapter(n)
                && file.EndsWith(".png") && int.TryParse(file[..^4], out var p) && p >= 1 && p <= title.Chapters[n - 1]
                => Png.Page(title.Slug, n, p),
            _ => null
        };
    }
}

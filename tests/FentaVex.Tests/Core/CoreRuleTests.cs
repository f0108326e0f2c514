using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Input;
using FentaVex.Core.Helpers;
using FentaVex.Core.Net;
using FentaVex.Core.Remote;
using FentaVex.Core.Services;
using HtmlAgilityPack;

namespace FentaVex.Tests.Core;

/// <summary>Core rules that need no site.</summary>
public class CoreRuleTests
{
    /// <summary>
    /// Records the addresses asked for and answers each with the page given, by default a page
    /// without items.
    /// </summary>
    private sealed class RecordingHandler(string page = "<html><body><div class=\"item-list\"></div></body></html>") : HttpClientHandler
    {
        /// <summary>
        /// Addresses in the order they were requested.
        /// </summary>
        public List<string> Urls { get; } = [];

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // OriginalString keeps the address exactly as the adapter built it, so the expected
            // strings compare character for character.
            Urls.Add(request.RequestUri!.OriginalString);
            // The same page answers every request, whatever the address.
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(page) });
        }
    }

    /// <summary>site, list address (or, with page 0, a search key), page, address asked for.</summary>
    public static TheoryData<string, string, int, string> Requests => new()
    {
        { "MangaNato", "https://manganato.com/genre-all", 1, "https://manganato.com/genre-all" },
        { "MangaNato", "https://manganato.com/genre-all", 2, "https://manganato.com/genre-all/2" },
        { "MangaNato", "https://manganato.com/genre-all?type=topview", 2, "https://manganato.com/genre-all/2?type=topview" },
        { "MangaNato", "https://mangakakalot.com/manga_list?type=x&page=1", 2, "https://mangakakalot.com/manga_list/?type=x&page=2" },
        { "MangaNato", " one piece ", 0, "https://manganato.com/search/story/one_piece" },
        { "MangaKakalot", "https://mangakakalot.com/manga_list?type=latest&state=all&page=1", 3, "https://mangakakalot.com/manga_list?type=latest&state=all&page=3" },
        { "MangaKakalot", "https://mangakakalot.com/search/author/x", 1, "https://mangakakalot.com/search/author/x?page=1" },
        { "MangaKakalot", "https://manganato.com/genre-2", 2, "https://manganato.com/genre-2/2" },
        { "MangaKakalot", "one piece", 0, "https://mangakakalot.com/search/story/one_piece" },
        { "ReadComicOnline", "https://readcomiconline.li/Status/Completed", 1, "https://readcomiconline.li/Status/Completed" },
        { "ReadComicOnline", "https://readcomiconline.li/Status/Completed", 3, "https://readcomiconline.li/Status/Completed?page=3" },
        { "ReadComicOnline", "https://readcomiconline.li/Search/Comic?keyword=a", 2, "https://readcomiconline.li/Search/Comic?keyword=a&page=2" },
        { "ReadComicOnline", " bat man ", 0, "https://readcomiconline.li/Search/Comic?keyword=bat+man" },
        { "Nettruyen", "http://www.nettruyen.com/hot", 1, "http://www.nettruyen.com/hot" },
        { "Nettruyen", "http://www.nettruyen.com/hot", 2, "http://www.nettruyen.com/hot?page=2" },
        { "Nettruyen", "http://www.nettruyen.com/tim-truyen?status=-1&sort=10", 2, "http://www.nettruyen.com/tim-truyen?status=-1&sort=10&page=2" },
        { "Nettruyen", "one piece", 0, "http://www.nettruyen.com/tim-truyen?keyword=one+piece" },
        { "TruyenVN", "https://truyenvn.com/danh-sach-truyen?m_orderby=views", 1, "https://truyenvn.com/danh-sach-truyen?m_orderby=views" },
        { "TruyenVN", "https://truyenvn.com/danh-sach-truyen?m_orderby=views", 2, "https://truyenvn.com/danh-sach-truyen/page/2?m_orderby=views" },
        { "TruyenVN", "https://truyenvn.com/truyen-hoan-thanh/", 3, "https://truyenvn.com/truyen-hoan-thanh/page/3" },
        { "TruyenVN", "one piece", 0, "https://truyenvn.com/?s=one+piece&post_type=wp-manga" },
        { "MangaReader", "https://www.mangareader.net/popular", 1, "https://www.mangareader.net/popular" },
        { "MangaReader", "https://www.mangareader.net/popular", 3, "https://www.mangareader.net/popular/60" },
        { "MangaReader", "https://www.mangareader.net/search/?w=a&rd=0", 1, "https://www.mangareader.net/search/?w=a&rd=0&p=0" },
        { "MangaReader", "https://www.mangareader.net/search/?w=a&rd=0", 3, "https://www.mangareader.net/search/?w=a&rd=0&p=60" },
        { "MangaReader", " one piece ", 0, "https://www.mangareader.net/search/?nsearch=one+piece&msearch=" },
    };

    [Theory, MemberData(nameof(Requests))]
    public async Task Lists_and_searches_ask_for_the_site_address_and_a_page_without_items_is_empty(string name, string input, int page, string expected)
    {
        var recorder = new RecordingHandler();
        HttpClientHelper.HttpClientHandler = recorder;
        var site = Adapters.Get(name);

        // Page 0 treats the input as a search key. For example, page 2 of a list ending in
        // ?type=topview is expected as /2 inserted before the query, and a key with spaces around
        // it is trimmed and joined.
        var found = page == 0 ? await site.Search(input) : await site.GetListMangaAtPageAsync(input, page);

        // Each call must make exactly one request.
        Assert.Equal(expected, Assert.Single(recorder.Urls));
        // The default page has an empty item list, so nothing is found.
        Assert.Empty(found);
    }

    /// <summary>site, and a title's page in its markup that has neither genres nor chapters.</summary>
    public static TheoryData<string, string> BareTitles => new()
    {
        { "MangaNato", "<div class='panel-story-info'><div class='story-info-right'></div></div>" },
        { "MangaKakalot", "<div class='manga-info-top'><ul class='manga-info-text'></ul></div>" },
        { "ReadComicOnline", "<div class='content space-top'><h3>X</h3><div class='cover'><img src='/x.png'></div><div class='info'><p>Status: Ongoing</p></div></div><div class='content space-top'></div>" },
    };

    [Theory, MemberData(nameof(BareTitles))]
    public async Task A_title_without_genres_or_chapters_has_empty_lists(string name, string page)
    {
        // Every address, the title's included, gets the bare markup.
        HttpClientHelper.HttpClientHandler = new RecordingHandler(page);
        var site = Adapters.Get(name);

        var manga = await site.GetMangaAsync(site.Website.BaseUrl + "/x");

        Assert.Empty(manga.Genres);
        Assert.Empty(manga.Chapters);
    }

    [Fact]
    public async Task MangaNato_reads_a_chapter_without_pages_and_a_list_item_without_an_image()
    {
        var site = Adapters.Get("MangaNato");
        HttpClientHelper.HttpClientHandler = new RecordingHandler();
        // The default page has no images, so the chapter yields an empty list rather than failing.
        Assert.Empty(await site.GetListImageUrlAsync("https://manganato.com/x/chapter-1"));

        // A list item with a link but no image must still be read.
        HttpClientHelper.HttpClientHandler = new RecordingHandler("<div class='content-genres-item'><a href='/manga-x'></a></div>");
        var listed = await site.GetListMangaAtPageAsync(site.Website.MangaListUrl, 1);

        // The relative link is completed with the site's base address.
        Assert.Equal("https://manganato.com/manga-x", Assert.Single(listed).Url);
    }

    [Theory]
    [InlineData(null, null)]
    [InlineData("//cdn.example/a.png", "https://cdn.example/a.png")]
    [InlineData("/genre-2", "https://manganato.com/genre-2")]
    [InlineData("http://other.example/x", "http://other.example/x")]
    public void GetFullUrl_completes_relative_addresses_with_the_site(string url, string expected)
    {
        // Null stays null, a scheme-relative address gets https, a root-relative one gets the
        // site's base, and an absolute one is kept.
        Assert.Equal(expected, new MangaNato().GetFullUrl(url));
    }

    [Theory]
    [InlineData("View : 1.2M", 1_200_000)]
    [InlineData("Views: 12.5K", 12_500)]
    [InlineData("1,234", 1234)]
    [InlineData("Lượt xem 1.234.567", 1_234_567)]
    [InlineData("no count", 0)]
    [InlineData(null, 0)]
    public void ConvertToInt_reads_the_first_count_in_a_text(string text, int expected)
    {
        // M and K scale the number (1.2M gives 1,200,000, and 12.5K gives 12,500), dots or commas
        // between groups of three digits are separators (1.234.567 gives 1,234,567), and text
        // without digits, or null, gives 0; null works because this is an extension method.
        Assert.Equal(expected, text.ConvertToInt());
    }

    /// <summary>A loopback server whose first replies are broken; later ones are a page.</summary>
    private sealed class FlakyServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Url reads back.
        /// </summary>
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        private readonly int _failures;
        private int _attempts;

        public FlakyServer(int failures)
        {
            _failures = failures;
            _listener.Start();
            // The accept loop runs in the background until Dispose stops the listener.
            _ = Task.Run(ServeAsync);
        }

        public string Url => $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/";
        /// <summary>
        /// Read with Volatile, because the server task increments the count on another thread.
        /// </summary>
        public int Attempts => Volatile.Read(ref _attempts);

        private async Task ServeAsync()
        {
            try
            {
                while (true)
                {
                    using var client = await _listener.AcceptTcpClientAsync();
                    // Increment returns the new count, so connections 1 to _failures fail; with
                    // failures 1, the first attempt fails and the second succeeds.
                    var failing = Interlocked.Increment(ref _attempts) <= _failures;
                    var stream = client.GetStream();
                    var request = new StringBuilder();
                    var buffer = new byte[4096];
                    // Reads until the blank line that ends the request headers, or until the
                    // client closes the connection, which makes read return 0.
                    while (!request.ToString().Contains("\r\n\r\n"))
                    {
                        var read = await stream.ReadAsync(buffer);
                        if (read == 0) break;
                        request.Append(Encoding.ASCII.GetString(buffer, 0, read));
                    }
                    // A reply that is not HTTP fails the attempt; the HTTP stack does not retry it.
                    const string body = "<html><body>ok</body></html>";
                    // Content-Length is body.Length because the ASCII body has one byte per
                    // character.
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(failing ? "NOT HTTP\r\n\r\n"
                        : $"HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}"));
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        /// <summary>
        /// Stopping the listener makes the pending accept throw, which ends the loop in the catch.
        /// </summary>
        public void Dispose() => _listener.Stop();
    }

    [Theory]
    [InlineData(0, 5, 1, false)] // 0 counts as one attempt, and a failed attempt gives null
    [InlineData(3, 5, 3, false)]
    [InlineData(3, 1, 2, true)]  // stops at the first success
    public async Task LoadFromWebAsync_retries_failed_attempts(int retry, int failures, int attempts, bool loaded)
    {
        using var server = new FlakyServer(failures);

        // The last argument is the retry count that the cases vary.
        var document = await HtmlWebExtension.LoadFromWebAsync(new HtmlWeb(), server.Url, CancellationToken.None, retry);

        // With retry 3 and failures 5, all three attempts fail and nothing loads; with retry 3 and
        // failures 1, the second attempt succeeds and the retries stop.
        Assert.Equal(attempts, server.Attempts);
        Assert.Equal(loaded, document != null);
    }

    [Fact]
    public async Task LoadFromWebAsync_rethrows_cancellation()
    {
        using var server = new FlakyServer(0);

        // The token is already cancelled, so the call must throw instead of returning null the way
        // a failed attempt does.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(
            () => HtmlWebExtension.LoadFromWebAsync(new HtmlWeb(), server.Url, new CancellationToken(true), 3));
    }

    /// <summary>
    /// A minimal ICommand that records each parameter it runs with.
    /// </summary>
    private sealed class Command(Func<object, bool> accepts) : ICommand
    {
        public List<object> Ran { get; } = [];
        /// <summary>
        /// The event is never raised, so its accessors do nothing.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => accepts(parameter);
        public void Execute(object parameter) => Ran.Add(parameter);
    }

    [Theory]
    [InlineData("open", true)]
    [InlineData("closed", false)]
    public void TryExecute_runs_only_when_CanExecute_accepts_the_parameter(string parameter, bool runs)
    {
        var command = new Command(p => (string)p == "open");

        command.TryExecute(parameter);

        // A rejected parameter must leave Ran empty.
        Assert.Equal(runs ? [parameter] : [], command.Ran);
    }

    [Fact]
    public async Task GCService_runs_a_full_collection_on_the_tick_after_a_request()
    {
        // The count of full collections before the request.
        var collections = GC.CollectionCount(2);
        GCService.Collect();

        // Polls every 100 ms for up to 12 seconds, because the collection happens on a later tick
        // rather than in the call.
        var end = DateTime.UtcNow.AddSeconds(12);
        while (GC.CollectionCount(2) == collections && DateTime.UtcNow < end)
        {
            await Task.Delay(100);
        }
        Assert.True(GC.CollectionCount(2) > collections);
    }
}

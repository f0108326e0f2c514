using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FentaVex.Core.Net;
using FentaVex.Core.Remote;
using FentaVex.Core.Services;
using FentaVex.Sites;

namespace FentaVex.Tests.Core;

/// <summary>
/// One sites stand-in on a free loopback port for the adapter tests; Use points the app's one
/// HttpClient at it (tests that install another handler run between them).
/// </summary>
public sealed class SitesFixture : IAsyncLifetime
{
    private SitesServer _server;
    private SitesHandler _handler;

    public async Task InitializeAsync()
    {
        _server = await SitesServer.StartAsync();
        _handler = new SitesHandler(_server.BaseUrl);
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();

    public void Use() => HttpClientHelper.HttpClientHandler = _handler;

    public string BaseUrl => _server.BaseUrl;
}

internal static class Adapters
{
    /// <summary>The provider's sites and the obsolete MangaReader adapter, by name.</summary>
    public static TheoryData<string> Names => new() { "MangaNato", "MangaKakalot", "ReadComicOnline", "Nettruyen", "TruyenVN", "MangaReader" };

#pragma warning disable CS0612 // MangaReaderWebsite is obsolete, and still tested.
    public static IRemoteWebsite Get(string name) =>
        name == "MangaReader" ? new MangaReaderWebsite() : new WebsiteProvider().GetRemoteService(name);
#pragma warning restore CS0612
}

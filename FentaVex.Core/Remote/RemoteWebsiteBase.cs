/*
 * Base for site scrapers: each subclass supplies the Website description and the five scraping
 * methods, and gets shared helpers for resolving links, decoding HTML entities and loading pages
 * through a shared HttpClient. The virtual image-count and single-image methods fall back to
 * fetching a chapter's whole image list on every call.
 */
using HtmlAgilityPack;
using FentaVex.Core.Entities;
using FentaVex.Core.Net;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;

namespace FentaVex.Core.Remote
{
    public abstract class RemoteWebsiteBase : IRemoteWebsite
    {
        public abstract Website Website { get; }

        public abstract Task<IList<Manga>> GetListMangaAtPageAsync(string baseUrl, int pageIndex, CancellationToken cancellationToken = default);
        public abstract Task<IList<Manga>> Search(string key, CancellationToken cancellationToken = default);
        public abstract Task<IList<Genre>> GetListGenreAsync();
        public abstract Task<Manga> GetMangaAsync(string url, CancellationToken cancellationToken = default);
        public abstract Task<IList<string>> GetListImageUrlAsync(string url, CancellationToken token = default);
        /// <summary>
        /// Reads the helper's client on each access, so all subclasses use whatever client the
        /// helper exposes.
        /// </summary>
        protected static HttpClient _client => HttpClientHelper.HttpClient;

        /// <summary>
        /// Sites that give a chapter's images in one page count the list; single-page sites
        /// override this and GetChapterImageUrl.
        /// </summary>
        public virtual async Task<int> GetImageCountAsync(string chapterUrl, CancellationToken token = default)
        {
            return (await GetListImageUrlAsync(chapterUrl, token)).Count;
        }

        /// <summary>
        /// The index is 1-based, as on the single-page sites.
        /// </summary>
        public virtual async Task<string> GetChapterImageUrl(string chapterUrl, int index, CancellationToken token = default)
        {
            // Index 1 reads element 0, so the index must lie between 1 and the image count; each
            // call fetches the chapter page again.
            return (await GetListImageUrlAsync(chapterUrl, token))[index - 1];
        }

        public bool IsAbsoluteUrl(string url)
        {
            // Only a leading slash marks a URL as relative here, so "//host/x" also counts as
            // relative.
            return !url.StartsWith("/");
        }

        public string GetFullUrl(string url)
        {
            if (url == null)
            {
                return null;
            }
            if (url.StartsWith("//"))
            {
                return "https:" + url;
            }
            else if (url.StartsWith("/"))
            {
                return Website.BaseUrl + url;
            }
            // Anything else, such as "page2.html", is returned unchanged.
            return url;
        }

        private string CombineUrl(string baseUrl, string url)
        {
            // Remove the slash at the end.
            if (baseUrl.EndsWith("/"))
            {
                baseUrl = baseUrl.Remove(baseUrl.Length - 1);
            }
            // Remove the slash at the begin
            if (url.StartsWith("/"))
            {
                url = url.Substring(1);
            }

            // Exactly one slash joins the parts: "a/" and "/b" give "a/b".
            return baseUrl + "/" + url;
        }

        public string Decode(string encoded)
        {
            return WebUtility.HtmlDecode(encoded);
        }

        protected async Task<HtmlDocument> LoadDocumentFormWebAsync(string url, CancellationToken cancellation = default)
        {
            using var response = await _client.GetAsync(url, cancellation);
            // A non-success status throws HttpRequestException before any parsing.
            response.EnsureSuccessStatusCode();

            var documentStream = await response.Content.ReadAsStreamAsync();
            var document = new HtmlDocument();
            // The stream is read fully here, before the using declaration disposes the response at
            // method exit.
            document.Load(documentStream);

            return document;
        }
    }
}

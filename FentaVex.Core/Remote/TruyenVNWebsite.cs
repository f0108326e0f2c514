/*
 * Reads the TruyenVN site's HTML pages into the app's entities. Each method loads a page through
 * LoadDocumentFormWebAsync and picks out nodes by XPath, passing links through GetFullUrl and
 * names through Trim and Decode. List pages and search results both go through CrawlMangasInPage,
 * which yields only a light Manga per item. GetMangaAsync fills in the full details and the
 * numbered chapters of one manga.
 */
using FentaVex.Core.Common;
using FentaVex.Core.Entities;
using FentaVex.Core.Helpers;
using HtmlAgilityPack;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net;

namespace FentaVex.Core.Remote
{
    public class TruyenVNWebsite : RemoteWebsiteBase
    {
        /// <summary>
        /// Name is stored in each parsed Manga's Website field, and DownloadManager passes that
        /// field to the website provider to get the remote service back. OtherMangaLists offers the
        /// list ordered by views, the list ordered by latest update, and the completed titles.
        /// </summary>
        public override Website Website { get; } = new Website
        {
            Name = "TruyenVN",
            DisplayName = "Truyện VN",
            BaseUrl = "https://truyenvn.com",
            MangaListUrl = "https://truyenvn.com/danh-sach-truyen",
            OtherMangaLists = new List<WebsiteUrl>
            {
                new WebsiteUrl("Xem nhiều", "https://truyenvn.com/danh-sach-truyen?m_orderby=views"),
                new WebsiteUrl("Mới cập nhật", "https://truyenvn.com/danh-sach-truyen?m_orderby=latest"),
                new WebsiteUrl("Hoàn thành", "https://truyenvn.com/truyen-hoan-thanh")
            },
            Language = "vi"
        };

        /// <summary>
        /// Later pages put "/page/N" before the query: ".../danh-sach-truyen?m_orderby=views" page 2
        /// becomes ".../danh-sach-truyen/page/2?m_orderby=views".
        /// </summary>
        public override Task<IList<Manga>> GetListMangaAtPageAsync(string baseUrl, int pageIndex, CancellationToken cancellationToken = default)
        {
            string url = baseUrl;
            // Page 1, or any lower index, loads baseUrl unchanged. TrimEnd('/') stops a trailing
            // slash from doubling: ".../truyen-hoan-thanh/" at page 3 becomes
            // ".../truyen-hoan-thanh/page/3".
            if (pageIndex > 1)
            {
                var parts = baseUrl.Split('?');
                url = $"{parts[0].TrimEnd('/')}/page/{pageIndex}" + (parts.Length > 1 ? "?" + parts[1] : "");
            }
            return CrawlMangasInPage(url, cancellationToken);
        }

        public override Task<IList<Manga>> Search(string key, CancellationToken cancellationToken = default)
        {
            // Spaces become '+' and other reserved characters are escaped, as on the other
            // Vietnamese site.
            key = WebUtility.UrlEncode(key.Trim());
            // The key must not be null, since Trim is called on it. The trimmed, encoded key sits
            // between "?s=" and the post_type parameter.
            return CrawlMangasInPage("https://truyenvn.com/?s=" + key + "&post_type=wp-manga", cancellationToken);
        }

        public override async Task<IList<Genre>> GetListGenreAsync()
        {
            // Genres are read from the genre menu on the manga list page. Each link gives a Genre
            // whose address goes through GetFullUrl and whose name is trimmed and HTML-decoded.
            var doc = await LoadDocumentFormWebAsync(Website.MangaListUrl);
            return doc.DocumentNode.SelectNodes("//ul[@class='genres']//a")
                .Select(node => new Genre(GetFullUrl(node.Attributes["href"].Value), node.InnerText.Trim().Decode()))
                .ToList();
        }

        public override async Task<IList<string>> GetListImageUrlAsync(string url, CancellationToken token = default)
        {
            // Addresses keep document order, and DownloadManager numbers the saved files by that
            // order. A page with no reading images gives an empty list.
            var doc = await LoadDocumentFormWebAsync(url, token);
            // Lazily loaded pages keep the real address in data-src.
            return doc.DocumentNode.SelectNodes("//div[@class='reading-content']//img")?
                .Select(node => GetFullUrl((node.Attributes["data-src"]?.Value ?? node.Attributes["src"].Value).Trim()))
                .ToList() ?? new List<string>();
        }

        public override async Task<Manga> GetMangaAsync(string url, CancellationToken cancellationToken = default)
        {
            var doc = await LoadDocumentFormWebAsync(url, cancellationToken);
            var root = doc.DocumentNode;
            // Authors and Genres become empty lists and Description null when their blocks are
            // missing. The cover is taken only from data-src. ReadCount goes through ConvertToInt,
            // so a views block reading "1.2M" gives 1200000 and a missing block gives 0.
            var manga = new Manga
            {
                Url = url,
                Name = root.SelectSingleNode("//div[@class='post-title']/h1").InnerText.Trim().Decode(),
                Thumbnail = GetFullUrl(root.SelectSingleNode("//div[@class='summary_image']//img")?.Attributes["data-src"]?.Value),
                Authors = root.SelectNodes("//div[@class='author-content']/a")?
                    .Select(node => new Author { Name = node.InnerText.Trim().Decode(), Url = GetFullUrl(node.Attributes["href"]?.Value) })
                    .ToList() ?? new List<Author>(),
                Genres = root.SelectNodes("//div[@class='genres-content']/a")?
                    .Select(node => new Genre(GetFullUrl(node.Attributes["href"].Value), node.InnerText.Trim().Decode()))
                    .ToList() ?? new List<Genre>(),
                // "Hoàn thành" means completed; any other status counts as ongoing.
                Status = root.SelectSingleNode("//div[@class='post-status']//div[@class='summary-content']")?.InnerText.Trim() == "Hoàn thành"
                    ? MangaStatus.Completed : MangaStatus.OnGoing,
                ReadCount = root.SelectSingleNode("//div[@class='post-views']")?.InnerText.ConvertToInt() ?? 0,
                Description = root.SelectSingleNode("//div[@class='summary__content']")?.InnerText.Trim().Decode(),
                Website = Website.Name
            };
            // The site lists the newest chapter first; reversed, the oldest gets Index 1.
            var chapters = root.SelectNodes("//li[@class='wp-manga-chapter']/a")?
                .Select(node => new Chapter { Url = GetFullUrl(node.Attributes["href"].Value), Name = node.InnerText.Trim().Decode() })
                .Reverse().ToList() ?? new List<Chapter>();
            // With links listed newest first as 12, 11, 10, the reversed list is 10, 11, 12 and
            // gets Index 1, 2, 3. ChapterCount is then the number of links read.
            for (int i = 0; i < chapters.Count; i++)
            {
                chapters[i].Index = i + 1;
            }
            manga.Chapters = chapters;
            manga.ChapterCount = chapters.Count;
            return manga;
        }

        /// <summary>
        /// Loads a list or search page and turns each item into a Manga with only its address,
        /// name, cover, hot flag and site name. GetMangaAsync supplies the rest of the details.
        /// </summary>
        private async Task<IList<Manga>> CrawlMangasInPage(string url, CancellationToken cancellationToken)
        {
            HtmlDocument doc = await LoadDocumentFormWebAsync(url, cancellationToken);
            // Lists and search results share one item layout; no item gives an empty list.
            var nodes = doc.DocumentNode.SelectNodes("//div[@class='page-item-detail']");
            if (nodes == null)
            {
                return new List<Manga>();
            }
            return nodes.Select(node =>
            {
                // The item's title link supplies both the address and the name. IsHot is true when
                // the item holds a span with the class hot.
                var link = node.SelectSingleNode(".//h3/a");
                return new Manga
                {
                    Url = GetFullUrl(link.Attributes["href"].Value),
                    Name = link.InnerText.Trim().Decode(),
                    Thumbnail = GetFullUrl(node.SelectSingleNode(".//img")?.Attributes["data-src"]?.Value),
                    IsHot = node.SelectSingleNode(".//span[@class='hot']") != null,
                    Website = Website.Name
                };
            }).ToList();
        }
    }
}

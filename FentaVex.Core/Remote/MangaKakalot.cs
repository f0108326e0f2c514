/*
 * Scrapes manga list, search, genre, detail and chapter image pages and turns their HTML into
 * Manga, Genre, Author and Chapter entities. Two page layouts are handled: one for addresses
 * containing "mangakakalot" and a second set of XPaths for every other address. List paging and
 * search each build a URL and pass it to CrawlMangasInPage, which picks the item nodes and maps
 * each one with CrawlMangaInNodeOfListMangaPage. Pages are loaded through
 * LoadDocumentFormWebAsync, and each scraped link goes through GetFullUrl. Absent optional
 * sections mostly give empty lists or null rather than errors.
 */
using HtmlAgilityPack;
using FentaVex.Core.Common;
using FentaVex.Core.Entities;
using FentaVex.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace FentaVex.Core.Remote
{
    public class MangaKakalot : RemoteWebsiteBase
    {
        /// <summary>
        /// Every list URL here already ends in "&amp;page=1", so the paging method below can swap
        /// that parameter out. Name is copied onto each scraped Manga as its Website.
        /// </summary>
        public override Website Website { get; } = new Website()
        {
            Name = "MangaKakalot",
            DisplayName = "Manga Kakalot",
            BaseUrl = "https://mangakakalot.com",
            MangaListUrl = "https://mangakakalot.com/manga_list?type=latest&category=all&state=all&page=1",
            OtherMangaLists = new List<WebsiteUrl>
            {
                new WebsiteUrl("Hot Manga", "https://mangakakalot.com/manga_list?type=topview&category=all&state=all&page=1"),
                new WebsiteUrl("New Manga", "https://mangakakalot.com/manga_list?type=newest&category=all&state=all&page=1"),
                new WebsiteUrl("Completed Manga", "https://mangakakalot.com/manga_list?type=newest&category=all&state=Completed&page=1")
            },
            Language = "en"
        };

        /// <summary>
        /// On mangakakalot.com any existing "&amp;page=N" is stripped and replaced; for example
        /// "...&amp;state=all&amp;page=1" with page 3 becomes "...&amp;state=all&amp;page=3". Other
        /// hosts use "/N" after the base, with page 1 left as the base itself.
        /// </summary>
        public override Task<IList<Manga>> GetListMangaAtPageAsync(string baseUrl, int pageIndex, CancellationToken cancellationToken = default)
        {
            string url;
            if (baseUrl.Contains("https://mangakakalot.com/"))
            {
                url = Regex.Replace(baseUrl, @"\&page=\d+", "");
                if (url.Contains("?"))
                {
                    url = $"{url}&page={pageIndex}";
                }
                else
                {
                    url = $"{url}?page={pageIndex}";
                }
            }
            else
            {
                // For a base like ".../genre-2", page 3 gives ".../genre-2/3".
                url = pageIndex == 1 ? baseUrl : $"{baseUrl}/{pageIndex}";
            }

            return CrawlMangasInPage(url, cancellationToken);
        }

        public override Task<IList<Manga>> Search(string key, CancellationToken cancellationToken = default)
        {
            // Spaces become underscores, so "one piece" searches "/search/story/one_piece". Other
            // reserved characters are escaped.
            key = Uri.EscapeDataString(key.Trim().Replace(" ", "_"));
            // Search always targets this host, so the crawl tries the list-truyen-item-wrap layout
            // first and then story_item.
            var url = "https://mangakakalot.com/search/story/" + key;
            return CrawlMangasInPage(url, cancellationToken);
        }

        public override async Task<IList<Genre>> GetListGenreAsync()
        {
            var genres = new List<Genre>();
            // Genres are read from the home page's category panel, not from a dedicated genre
            // page.
            var doc = await LoadDocumentFormWebAsync(Website.BaseUrl);
            // This throws if the category panel or its links are absent; only links without a
            // class attribute are kept as genres.
            var nodes = doc.DocumentNode.SelectSingleNode("//div[@class='panel-category']//table").SelectNodes(".//a");
            foreach (var node in nodes)
            {
                if (node.Attributes["class"] == null)
                {
                    var genre = new Genre
                    {
                        Name = node.InnerText,
                        Url = GetFullUrl(node.Attributes["href"].Value)
                    };
                    genres.Add(genre);
                }
            }
            return genres;
        }

        public override async Task<IList<string>> GetListImageUrlAsync(string url, CancellationToken token = default)
        {
            var doc = await LoadDocumentFormWebAsync(url, token);
            // Two reader layouts are tried in turn; data-src is preferred over src because it
            // holds the real image address on lazily loaded pages.
            var nodes = doc.DocumentNode.SelectSingleNode("//div[@class='container-chapter-reader']")?.SelectNodes("img");
            // The vungdoc container is tried only when the reader container is absent or holds no
            // img children.
            if (nodes == null)
            {
                nodes = doc.DocumentNode.SelectSingleNode("//div[@id='vungdoc']")?.SelectNodes("img");
            }
            // If neither container matched, nodes is null and an empty list is returned.
            return nodes?.Select(node =>
            {
                string src = node.Attributes["data-src"]?.Value;
                if (src == null)
                {
                    src = node.Attributes["src"]?.Value;
                }
                return GetFullUrl(src);
            }).ToList() ?? new List<string>();
        }

        public override async Task<Manga> GetMangaAsync(string url, CancellationToken cancellationToken = default)
        {
            var doc = await LoadDocumentFormWebAsync(url, cancellationToken);

            var manga = new Manga
            {
                Url = url
            };

            // Any address without "mangakakalot" is parsed with the Manganato layout, which picks
            // every XPath below.
            bool isManganato = !url.Contains("mangakakalot");

            //manga detail
            string nodeXPath = isManganato ? "//div[@class='panel-story-info']" : "//div[@class='manga-info-top']";
            // The page must contain the detail container, because detail is used below without a
            // null check.
            var detail = doc.DocumentNode.SelectSingleNode(nodeXPath);
            
            //thumbnail + name
            string thumbnailXPath = isManganato ? ".//span[@class='info-image']//img[@class='img-loading']" : ".//div[@class='manga-info-pic']/img";
            var thumbnailNode = detail.SelectSingleNode(thumbnailXPath);

            // A missing thumbnail node leaves Name null and passes null to GetFullUrl.
            manga.Thumbnail = GetFullUrl(thumbnailNode?.Attributes["src"].Value);
            manga.Name = thumbnailNode?.Attributes["alt"].Value;

            //info
            var infoXpath = isManganato ? "//div[@class='story-info-right']" : ".//ul[@class='manga-info-text']";
            // For Manganato the info block is searched from the document root with "//", while the
            // other layout searches inside detail. Rows are tr elements for Manganato and li
            // elements otherwise.
            var infoNodes = detail.SelectSingleNode(infoXpath).SelectNodes(isManganato ? ".//tr" : ".//li");

            //authors
            var authorNode = infoNodes?.FirstOrDefault(x => x.InnerText.Contains("Author(s) :"));
            // Each anchor in the author row becomes one Author, so several linked names give
            // several entries.
            var authors = authorNode?.Descendants("a").Select(node => new Author()
            {
                Name = node.InnerText,
                Url = GetFullUrl(node.Attributes["href"]?.Value)
            }).ToList();
            // Missing author, genre or status rows fall back to an empty list or OnGoing rather
            // than null.
            manga.Authors = authors ?? new List<Author>();

            //status
            var statusNode = infoNodes?.FirstOrDefault(x => x.InnerText.Contains("Status :"));
            if(statusNode != null)
            {
                // "Completed" anywhere in the row's text gives Completed. Any other text, such as
                // "Status : Ongoing", gives OnGoing.
                manga.Status = statusNode.InnerText.Contains("Completed") ? MangaStatus.Completed : MangaStatus.OnGoing;
            }
            else
            {
                manga.Status = MangaStatus.OnGoing;
            }

            //view count
            HtmlNode viewNode;
            if (!isManganato)
            {
                viewNode = infoNodes?.FirstOrDefault(x => x.InnerText.Contains("View :"));
            } 
            else
            {
                // Manganato shows the view count in p elements of a separate block rather than in
                // the info rows.
                viewNode = detail.SelectSingleNode(".//div[@class='story-info-right-extent']")?.Descendants("p").FirstOrDefault(x => x.InnerText.Contains("View :"));

            }            
            // The whole row text, label included (for example "View : 1,234"), is handed to
            // StringHelper.ConvertToInt. It gets null when no row matched.
            manga.ReadCount = StringHelper.ConvertToInt(viewNode?.InnerText);

            //genres
            var gerneNodes = infoNodes?.FirstOrDefault(x => x.InnerText.Contains("Genres :"))?.Descendants("a");
            // Genres come from the anchors of the row containing "Genres :". Each anchor must have
            // an href, since its Value is read without a null check.
            manga.Genres = gerneNodes?.Select(node => new Genre()
            {
                Name = node.InnerText,
                Url = GetFullUrl(node.Attributes["href"].Value)
            }).ToList() ?? new List<Genre>();


            //description
            var desNode = doc.DocumentNode.SelectSingleNode(isManganato ? "//div[@id='panel-story-info-description']" : "//div[@id='noidungm']");
            // Entities in the text are decoded before trimming. Description stays null when the
            // container is missing.
            manga.Description = desNode != null ? StringHelper.Decode(desNode.InnerText).Trim() : null;

            //chapters
            manga.Chapters = doc.DocumentNode.SelectSingleNode(isManganato ? "//ul[@class='row-content-chapter']" : "//div[@class='chapter-list']")?.Descendants("a")
                .Select(node => new Entities.Chapter
                {
                    Url = GetFullUrl(node.Attributes["href"].Value),
                    Name = node.InnerText.Trim()
                }).Reverse().ToList() ?? new List<Entities.Chapter>();


            // A missing chapter container gives an empty list.
            for (int i = 0; i < manga.Chapters.Count(); i++)
            {
                // After Reverse, the last chapter link on the page gets index 1. For three links
                // A, B, C in page order, C is 1, B is 2 and A is 3.
                manga.Chapters[i].Index = i + 1;
            }
            // ChapterCount always equals the number of chapter links found, which is zero when the
            // list is empty.
            manga.ChapterCount = manga.Chapters.Count;
            manga.Website = Website.Name;
            return manga;
        }

        /// <summary>
        /// This is shared by list paging and search. The layout is chosen from the URL string, not
        /// from the loaded page.
        /// </summary>
        private async Task<IList<Manga>> CrawlMangasInPage(string url, CancellationToken cancellationToken)
        {
            var doc = await LoadDocumentFormWebAsync(url, cancellationToken);
            HtmlNodeCollection nodes;
            // The host decides which item layouts are tried; each has a fallback class for search
            // and genre pages.
            if (url.Contains("mangakakalot"))
            {
                // The second class is queried only when the first matches nothing, so the two
                // layouts are never mixed in one result.
                nodes = doc.DocumentNode.SelectNodes("//div[@class='list-truyen-item-wrap']") ?? 
                    doc.DocumentNode.SelectNodes("//div[@class='story_item']");
            }
            else
            {
                nodes = doc.DocumentNode.SelectNodes("//div[@class='search-story-item']") ??
                    doc.DocumentNode.SelectNodes("//div[@class='content-genres-item']");
            }
     
            // No matching items gives an empty list, not null.
            if (nodes == null || nodes.Count == 0)
            {
                return new List<Manga>();
            }

            var mangas = new List<Manga>();
            // Items are kept in page order, one Manga per matched node.
            foreach (var node in nodes)
            {
                var manga = CrawlMangaInNodeOfListMangaPage(node);
                mangas.Add(manga);
            }
            return mangas.ToList();
        }

        private Manga CrawlMangaInNodeOfListMangaPage(HtmlNode mangaNode)
        {
            Manga manga = new Manga();
            // Returns null for a null node, though the list loop never passes one.
            if (mangaNode == null) return null;

            // Only a direct child anchor is read. An item without one, or an anchor lacking href,
            // throws here.
            var mangaLink = mangaNode.SelectSingleNode("a");
            manga.Url = GetFullUrl(mangaLink.Attributes["href"].Value);

            // The image must be a direct child of the link. data-src is preferred over src, as on
            // chapter pages.
            var img = mangaLink.SelectSingleNode("img");
            // A link without an img leaves the thumbnail and name null.
            manga.Thumbnail = GetFullUrl(img?.Attributes["data-src"]?.Value ?? img?.Attributes["src"]?.Value);
            manga.Name = img?.Attributes["alt"]?.Value;
            // List items carry only URL, thumbnail, name and website. Details come from
            // GetMangaAsync.
            manga.Website = Website.Name;

            return manga;
        }
    }
}

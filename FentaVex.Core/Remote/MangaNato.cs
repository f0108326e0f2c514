/*
 * Scrapes manga listings, search results, manga details and chapter page images from two related
 * HTML layouts, using HtmlAgilityPack XPath queries over documents fetched by the inherited
 * LoadDocumentFormWebAsync. The listing and search methods only build a URL and hand it to
 * CrawlMangasInPage, which picks the item nodes and maps each one through
 * CrawlMangaInNodeOfListMangaPage. GetMangaAsync and CrawlMangasInPage choose their XPaths by
 * checking whether the URL contains "mangakakalot", so both layouts share one code path. Relative
 * links are resolved with the inherited GetFullUrl, and every Manga built here is stamped with the
 * Name of the Website property.
 */
using HtmlAgilityPack;
using FentaVex.Core.Common;
using FentaVex.Core.Entities;
using FentaVex.Core.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System;

namespace FentaVex.Core.Remote
{
    public class MangaNato : RemoteWebsiteBase
    {
        public override Task<IList<Manga>> GetListMangaAtPageAsync(string baseUrl, int pageIndex, CancellationToken cancellationToken = default)
        {
            string url;

            // URLs containing "mangakakalot" page through a query parameter, while other URLs page
            // through a path segment placed before any query string.
            if (baseUrl.Contains("mangakakalot"))
            {
                // Strips an existing "&page=N" so the new page number is not added twice. For
                // example, "...?type=new&page=3" with page 5 becomes "...?type=new&page=5".
                url = $"{Regex.Replace(baseUrl, @"\&page=\d+", "")}";
                if (url.Contains("?"))
                {
                    url = $"{url}&page={pageIndex}";
                }
                else
                {
                    url = $"{url}?page={pageIndex}";
                }
            }
            else if (baseUrl.Contains("?") && pageIndex > 1)
            {
                var splitUrls = baseUrl.Split('?');
                url = $"{splitUrls[ 0 ]}/{pageIndex}?{splitUrls[ 1 ]}";
            }
            else
            {
                url = pageIndex == 1 ? baseUrl : $"{baseUrl}/{pageIndex}";
            }

            // Runs after every branch and inserts a slash before the query on manga_list paths.
            // For example, "manga_list?type=new&page=2" becomes "manga_list/?type=new&page=2".
            url = url.Replace("manga_list?", "manga_list/?");

            return CrawlMangasInPage(url, cancellationToken);
        }
        public override Task<IList<Manga>> Search(string key, CancellationToken cancellationToken = default)
        {
            // Search terms go in the path with spaces turned into underscores and other reserved
            // characters escaped. For example, " one piece " becomes "one_piece".
            key = Uri.EscapeDataString(key.Trim().Replace(" ", "_"));
            // The escaped key forms the last path segment of the search URL. Results are parsed by
            // the same listing crawler as the genre pages.
            var url = $"https://manganato.com/search/story/{key}";
            return CrawlMangasInPage(url, cancellationToken);
        }

        public override async Task<IList<Genre>> GetListGenreAsync()
        {
            // The genre list is fixed in code, so no page is fetched. Each URL has the same form
            // as the genre links that GetMangaAsync reads from detail pages.
            return new List<Genre>()
            {
                new Genre("https://manganato.com/genre-2", "Action"),
                new Genre("https://manganato.com/genre-4", "Adventure"),
                new Genre("https://manganato.com/genre-6", "Comedy"),
                new Genre("https://manganato.com/genre-7", "Cooking"),
                new Genre("https://manganato.com/genre-9", "Doujinshi"),
                new Genre("https://manganato.com/genre-10", "Drama"),
                new Genre("https://manganato.com/genre-12", "Fantasy"),
                new Genre("https://manganato.com/genre-13", "Gender bender"),
                new Genre("https://manganato.com/genre-14", "Harem"),
                new Genre("https://manganato.com/genre-15", "Historical"),
                new Genre("https://manganato.com/genre-16", "Horror"),
                new Genre("https://manganato.com/genre-45", "Isekai"),
                new Genre("https://manganato.com/genre-17", "Josei"),
                new Genre("https://manganato.com/genre-44", "Manhua"),
                new Genre("https://manganato.com/genre-43", "Manhwa"),
                new Genre("https://manganato.com/genre-19", "Martial arts"),
                new Genre("https://manganato.com/genre-20", "Mature"),
                new Genre("https://manganato.com/genre-21", "Mecha"),
                new Genre("https://manganato.com/genre-22", "Medical"),
                new Genre("https://manganato.com/genre-24", "Mystery"),
                new Genre("https://manganato.com/genre-25", "One shot"),
                new Genre("https://manganato.com/genre-26", "Psychological"),
                new Genre("https://manganato.com/genre-27", "Romance"),
                new Genre("https://manganato.com/genre-28", "School life"),
                new Genre("https://manganato.com/genre-29", "Sci fi"),
                new Genre("https://manganato.com/genre-30", "Seinen"),
                new Genre("https://manganato.com/genre-31", "Shoujo"),
                new Genre("https://manganato.com/genre-32", "Shoujo ai"),
                new Genre("https://manganato.com/genre-33", "Shounen"),
                new Genre("https://manganato.com/genre-34", "Shounen ai"),
                new Genre("https://manganato.com/genre-35", "Slice of life"),
                new Genre("https://manganato.com/genre-36", "Smut"),
                new Genre("https://manganato.com/genre-37", "Sports"),
                new Genre("https://manganato.com/genre-38", "Supernatural"),
                new Genre("https://manganato.com/genre-39", "Tragedy"),
                new Genre("https://manganato.com/genre-40", "Webtoons"),
                new Genre("https://manganato.com/genre-41", "Yaoi"),
                new Genre("https://manganato.com/genre-42", "Yuri"),
            };
        }


        public override async Task<IList<string>> GetListImageUrlAsync(string url, CancellationToken token = default)
        {
            var document = await LoadDocumentFormWebAsync(url, token);

            // Tries the reader container first and falls back to the div with id "vungdoc".
            // HtmlAgilityPack's SelectNodes returns null when nothing matches, which is what
            // triggers the fallback.
            var imgCollection = document.DocumentNode.SelectSingleNode("//div[@class='container-chapter-reader']")?.SelectNodes("img");

            if (imgCollection == null)
            {
                imgCollection = document.DocumentNode.SelectSingleNode("//div[@id='vungdoc']")?.SelectNodes("img");

            }

            // "data-src" is preferred over "src", so a lazily loaded image yields its real address
            // rather than a placeholder. A page with neither layout gives an empty list.
            return imgCollection?.Select(node => GetFullUrl(node.Attributes[ "data-src" ]?.Value ?? node.Attributes[ "src" ]?.Value)).ToList() ?? new List<string>();
        }

        public override async Task<Manga> GetMangaAsync(string url, CancellationToken cancellationToken = default)
        {
            var mangaDocument = await LoadDocumentFormWebAsync(url, cancellationToken);

            var manga = new Manga()
            {
                Url = url
            };

            // reading html data
            bool isManganato = !url.Contains("mangakakalot");
            // In each pair of XPaths, the first applies to the manganato layout and the second to
            // the "mangakakalot" layout. An expression starting with "//" searches the whole
            // document even when it is run on a node, but one starting with ".//" stays inside
            // that node.
            string panelStoryInfoXPath = isManganato ? "//div[@class='panel-story-info']" : "//div[@class='manga-info-top']";
            string imageXpath = isManganato ? ".//span[@class='info-image']//img[@class='img-loading']" : ".//div[@class='manga-info-pic']/img";
            string rightPanelXpath = isManganato ? "//div[@class='story-info-right']" : ".//ul[@class='manga-info-text']";
            string panelInfoChildren = isManganato ? ".//tr" : ".//li";
            string descriptionXPath = isManganato ? "//div[@id='panel-story-info-description']" : "//div[@id='noidungm']";
            string chapterListXPath = isManganato ? "//ul[@class='row-content-chapter']" : "//div[@class='chapter-list']";

            var panelStoryInfo = mangaDocument.DocumentNode.SelectSingleNode(panelStoryInfoXPath);
            // The cover image supplies both values: the thumbnail comes from its src and the manga
            // name from its alt text.
            var imageNode = panelStoryInfo.SelectSingleNode(imageXpath);
            manga.Thumbnail = GetFullUrl(imageNode?.Attributes[ "src" ].Value);
            manga.Name = imageNode?.Attributes[ "alt" ].Value;


            // The info rows (tr) or list items (li) are picked out below by the label text they
            // contain, such as "Author(s) :" or "Genres :".
            var panelInfoNodes = panelStoryInfo.SelectSingleNode(rightPanelXpath).SelectNodes(panelInfoChildren);


            // get list Author
            manga.Authors = panelInfoNodes?.FirstOrDefault(x => x.InnerText.Contains("Author(s) :"))?.Descendants("a")
                    .Select(node => new Author()
                    {
                        Name = node.InnerText,
                        Url = GetFullUrl(node.Attributes[ "href" ]?.Value)
                    }).ToList() ?? new List<Author>();

            // get Status
            var statusNode = panelInfoNodes?.FirstOrDefault(x => x.InnerText.Contains("Status :"));
            // A missing status row and any status text other than "Completed" both give OnGoing.
            if (statusNode != null)
            {
                manga.Status = statusNode.InnerText.Contains("Completed") ? MangaStatus.Completed : MangaStatus.OnGoing;
            }
            else
            {
                manga.Status = MangaStatus.OnGoing;
            }

            // get ReadCount
            var readCountNode = !isManganato ? panelInfoNodes?.FirstOrDefault(x => x.InnerText.Contains("View :")) : panelStoryInfo.SelectSingleNode(".//div[@class='story-info-right-extent']")
                ?.Descendants("p").FirstOrDefault(x => x.InnerText.Contains("View :"));
            // The whole matched text, label included, is passed to StringHelper.ConvertToInt. When
            // no view node is found, it receives null.
            manga.ReadCount = StringHelper.ConvertToInt(readCountNode?.InnerText);


            // get list Genre
            var genreNodes = panelInfoNodes?.FirstOrDefault(x => x.InnerText.Contains("Genres :"))?
                    .Descendants("a");
            manga.Genres = genreNodes?.Select(node => new Genre()
            {
                Name = node.InnerText,
                Url = GetFullUrl(node.Attributes[ "href" ].Value)
            }).ToList() ?? new List<Genre>();

            // get Description
            var descriptionNode = mangaDocument.DocumentNode.SelectSingleNode(descriptionXPath);
            manga.Description = descriptionNode?.InnerText.Decode().Trim();
            if (manga.Description != null && manga.Description.StartsWith("Description :"))
            {
                // For example, "Description : A boy sets sail" becomes "A boy sets sail".
                manga.Description = manga.Description.Substring("Description :".Length).TrimStart();
            }

            // get list Chapter
            var chapters = mangaDocument.DocumentNode.SelectSingleNode(chapterListXPath)
                ?.Descendants("a").Select(node => new Chapter()
                {
                    Url = GetFullUrl(node.Attributes[ "href" ].Value),
                    Name = node.InnerText.Trim()
                }).Reverse().ToList() ?? new List<Chapter>();

            // Numbering starts at 1 and follows the reversed order. For example, links A, B and C
            // in the document give C index 1, B index 2 and A index 3.
            for (int i = 0; i < chapters.Count(); i++)
            {
                chapters[ i ].Index = i + 1;
            }

            manga.Chapters = chapters;
            manga.ChapterCount = manga.Chapters.Count;
            manga.Website = Website.Name;

            return manga;
        }

        /// <summary>
        /// Both the paged listing and search end up here, so one parser serves every listing page.
        /// </summary>
        private async Task<IList<Manga>> CrawlMangasInPage(string url, CancellationToken cancellationToken)
        {
            // Load document
            var listMangaDocument = await LoadDocumentFormWebAsync(url, cancellationToken);

            // Query manga in document (Select all element contain a manga)
            HtmlNodeCollection mangaNodeCollection;
            // Each layout has two possible item containers. The second selector is tried only when
            // the first finds nothing.
            if (url.Contains("mangakakalot"))
            {
                mangaNodeCollection = listMangaDocument.DocumentNode.SelectNodes("//div[@class='list-truyen-item-wrap']")
                        ?? listMangaDocument.DocumentNode.SelectNodes("//div[@class='story_item']");
            }
            else
            {
                mangaNodeCollection = listMangaDocument.DocumentNode.SelectNodes("//div[@class='search-story-item']")
                   ?? listMangaDocument.DocumentNode.SelectNodes("//div[@class='content-genres-item']");
            }


            // A page with no recognised items, such as a search with no hits or a page past the
            // end, gives an empty list instead of null.
            if (mangaNodeCollection == null || mangaNodeCollection.Count == 0)
            {
                return new List<Manga>();
            }

            var crawledMangas = new List<Manga>();

            foreach (var mangaNode in mangaNodeCollection)
            {
                var manga = CrawlMangaInNodeOfListMangaPage(mangaNode);

                crawledMangas.Add(manga);
            }

            return crawledMangas.ToList();
        }
        /// <summary>
        /// Maps one listing item. The item's first direct child "a" gives the manga URL, and the
        /// img inside that link gives the thumbnail and name. The thumbnail prefers data-src over
        /// src, so lazily loaded images yield their real address. IsHot is true when an element
        /// with class "genres-item-hot" appears anywhere inside the item.
        /// </summary>
        private Manga CrawlMangaInNodeOfListMangaPage(HtmlNode mangaNode)
        {
            var newManga = new Manga();

            if (mangaNode == null)
                return null;

            // Query data

            var aTag = mangaNode.SelectSingleNode("a");

            newManga.Url = GetFullUrl(aTag.Attributes[ "href" ].Value);
            var imgTag = aTag.SelectSingleNode("img");
            newManga.Thumbnail = GetFullUrl(imgTag?.Attributes[ "data-src" ]?.Value ?? imgTag?.Attributes[ "src" ]?.Value);
            newManga.Name = imgTag?.Attributes[ "alt" ]?.Value;
            newManga.IsHot = mangaNode.SelectSingleNode(".//*[@class='genres-item-hot']") != null;
            newManga.Website = Website.Name;

            return newManga;
        }

        /// <summary>
        /// Maps an author link to an Author, leaving a null href for GetFullUrl to handle.
        /// </summary>
        private Author CrawlAuthorInNode(HtmlNode node)
        {
            return new Author()
            {
                Name = node.InnerText,
                Url = GetFullUrl(node.Attributes[ "href" ]?.Value)
            };
        }
        /// <summary>
        /// Maps a genre link to a Genre, reading its href attribute directly.
        /// </summary>
        private Genre CrawlGenreInNode(HtmlNode node)
        {
            return new Genre()
            {
                Name = node.InnerText,
                Url = GetFullUrl(node.Attributes[ "href" ].Value)
            };
        }
        /// <summary>
        /// Maps a chapter link to a Chapter, with the link text trimmed to form the name. Index is
        /// not set here.
        /// </summary>
        private Chapter CrawlChapterInNode(HtmlNode node)
        {
            return new Chapter()
            {
                Url = GetFullUrl(node.Attributes[ "href" ].Value),
                Name = node.InnerText.Trim()
            };
        }

        /// <summary>
        /// Describes this source. Name is copied onto every Manga produced above. The
        /// OtherMangaLists entries are query variants of the genre-all list, which
        /// GetListMangaAtPageAsync pages as "genre-all/N?query".
        /// </summary>
        public override Website Website { get; } = new Website()
        {
            Name = "MangaNato",
            DisplayName = "Manga Nato",
            BaseUrl = "https://manganato.com",
            MangaListUrl = "https://manganato.com/genre-all",
            OtherMangaLists = new List<WebsiteUrl>()
            {
                new WebsiteUrl("Hot Manga", "https://manganato.com/genre-all?type=topview"),
                new WebsiteUrl("New Manga", "https://manganato.com/genre-all?type=newest"),
                new WebsiteUrl("Completed Manga", "https://manganato.com/genre-all?state=completed")
            },
            Language = "en"
        };
    }
}

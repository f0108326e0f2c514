/*
 * Turns user actions into named analytics events, each with one text value built as the website,
 * then the manga name, then the chapter name or chapter count where one is given; "show_manga" for
 * a TruyenVN title sends "TruyenVN: " followed by the manga name.
 */
using FentaVex.Core.Entities;
using FentaVex.Mobile.Services;
using Prism.Ioc;
using Prism.Unity;
using Xamarin.Forms;

namespace FentaVex.Mobile.Helpers
{
    /// <summary>
    /// The app's analytics events, handed to the IAnalyticsService that the platform registers.
    /// </summary>
    public static class AnalyticsService
    {
        /// <summary>
        /// Resolved from the Prism container on every use, so Application.Current must be a
        /// PrismApplication with an IAnalyticsService registered before any event is logged.
        /// </summary>
        static IAnalyticsService Service => ((PrismApplication)Application.Current).Container.Resolve<IAnalyticsService>();

        public static void LogEvent(string eventName) => Service.LogEvent(eventName);

        public static void LogShowWebsite(string websiteName) => Service.LogEvent("show_website", websiteName);

        public static void LogShowManga(Manga manga) => Service.LogEvent("show_manga", $"{manga.Website}: {manga.Name}");

        public static void LogSearch(string websiteName, string key) => Service.LogEvent("search", $"{websiteName}: {key}");

        public static void LogFilterByGenre(string websiteName, string genreName) => Service.LogEvent("filter_genre", $"{websiteName}: {genreName}");

        public static void LogFilterByAuthor(string websiteName, string authorName) => Service.LogEvent("filter_author", $"{websiteName}: {authorName}");

        public static void LogBookmarkManga(Manga manga) => Service.LogEvent("bookmark_manga", $"{manga.Website}: {manga.Name}");

        public static void LogReadManga(Manga manga, Chapter chapter) => Service.LogEvent("read_manga", $"{manga.Website}: {manga.Name}: {chapter.Name}");

        public static void LogDownloadManga(Manga manga, int chapterCount) => Service.LogEvent("download_manga", $"{manga.Website}: {manga.Name}: {chapterCount}");
    }
}

using FentaVex.Core.Entities;
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Essentials;

namespace FentaVex.Mobile.Services
{
    /// <summary>
    /// The manga the user opened (the history) and the bookmarked ones, each kept as its own copy
    /// in a LiteDB file in the app data folder, so that removing a history entry keeps its
    /// bookmark. A manga is found by its address; both copies share its id.
    /// </summary>
    public class LocalService : ILocalService
    {
        static string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, "fentavex.db");

        /// <summary>
        /// Opened per call, so the file is never held between calls.
        /// </summary>
        static T Use<T>(Func<ILiteCollection<Manga>, ILiteCollection<Manga>, T> action)
        {
            using (var database = new LiteDatabase($"Filename={DatabasePath};Connection=shared"))
            {
                var history = database.GetCollection<Manga>("history");
                var bookmarks = database.GetCollection<Manga>("bookmarks");
                history.EnsureIndex(x => x.Url);
                bookmarks.EnsureIndex(x => x.Url);
                return action(history, bookmarks);
            }
        }

        static void Use(Action<ILiteCollection<Manga>, ILiteCollection<Manga>> action) =>
            Use((history, bookmarks) =>
            {
                action(history, bookmarks);
                return true;
            });

        /// <summary>
        /// Stores the manga in the history, and as the bookmark copy when it is bookmarked.
        /// </summary>
        public void Upsert(Manga manga) => Use((history, bookmarks) =>
        {
            AssignId(manga, history, bookmarks);
            history.Upsert(manga);
            if (manga.IsBookmark)
            {
                bookmarks.Upsert(manga);
            }
        });

        /// <summary>
        /// A manga not stored yet takes a new id.
        /// </summary>
        static void AssignId(Manga manga, ILiteCollection<Manga> history, ILiteCollection<Manga> bookmarks)
        {
            if (manga.Id == Guid.Empty)
            {
                manga.Id = (history.FindOne(x => x.Url == manga.Url) ?? bookmarks.FindOne(x => x.Url == manga.Url))?.Id ?? Guid.NewGuid();
            }
        }

        public Manga Get(string url) => Use((history, bookmarks) =>
            history.FindOne(x => x.Url == url) ?? bookmarks.FindOne(x => x.Url == url));

        public Manga Get(Manga manga) => Get(manga.Url);

        /// <summary>
        /// Joins the manga, just read from its site, with its stored copy: the store takes the
        /// site's data, and the manga takes what only the device knows (id, bookmark, read mode,
        /// download status, read times and progress). With no stored copy, stores nothing and
        /// returns true, so the caller stores the manga itself.
        /// </summary>
        public bool Sync(Manga manga)
        {
            var stored = Get(manga);
            if (stored == null)
            {
                return true;
            }
            // The stored chapters' progress moves onto the manga's chapters here.
            stored.CopyRemoteData(manga);
            manga.Id = stored.Id;
            manga.IsBookmark = stored.IsBookmark;
            manga.ReadedAt = stored.ReadedAt;
            manga.ReadMode = stored.ReadMode;
            manga.DownloadStatus = stored.DownloadStatus;
            manga.ReadProgress = stored.ReadProgress;
            Upsert(manga);
            return false;
        }

        public List<Manga> GetHistory() => Use((history, _) =>
            history.FindAll().OrderByDescending(x => x.ReadedAt ?? DateTime.MinValue).ToList());

        public void RemoveHistory(Manga manga) => Use((history, _) => { history.DeleteMany(x => x.Url == manga.Url); });

        /// <summary>
        /// Stores the bookmark copy; a history copy only takes the flag.
        /// </summary>
        public void Bookmark(Manga manga)
        {
            manga.IsBookmark = true;
            Use((history, bookmarks) =>
            {
                AssignId(manga, history, bookmarks);
                bookmarks.Upsert(manga);
                history.Update(manga);
            });
        }

        /// <summary>
        /// Drops the bookmark copy; a history copy only loses the flag.
        /// </summary>
        public void UnBookmark(Manga manga)
        {
            manga.IsBookmark = false;
            Use((history, bookmarks) =>
            {
                bookmarks.DeleteMany(x => x.Url == manga.Url);
                history.Update(manga);
            });
        }

        public IList<Manga> GetListBookmark() => Use((_, bookmarks) => bookmarks.FindAll().ToList());

        public IList<Manga> GetMangas(IList<Guid> mangaIds) => Use((history, bookmarks) =>
            mangaIds.Select(id => history.FindById(id) ?? bookmarks.FindById(id)).Where(x => x != null).ToList());
    }
}

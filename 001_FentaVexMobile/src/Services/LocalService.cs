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
    /// The manga the user opened, kept in a LiteDB file in the app data folder: the history is all
    /// of them, newest read first; bookmarks are the ones marked so. A manga is found by its address.
    /// </summary>
    public class LocalService : ILocalService
    {
        static string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, "fentavex.db");

        /// <summary>
        /// Opened per call, so the file is never held between calls.
        /// </summary>
        static LiteDatabase Open() => new LiteDatabase($"Filename={DatabasePath};Connection=shared");

        static ILiteCollection<Manga> Mangas(LiteDatabase database)
        {
            var mangas = database.GetCollection<Manga>("mangas");
            mangas.EnsureIndex(x => x.Url);
            return mangas;
        }

        /// <summary>
        /// A manga not stored yet takes a new id; one stored under its address takes that id.
        /// </summary>
        public void Upsert(Manga manga)
        {
            using (var database = Open())
            {
                var mangas = Mangas(database);
                if (manga.Id == Guid.Empty)
                {
                    manga.Id = mangas.FindOne(x => x.Url == manga.Url)?.Id ?? Guid.NewGuid();
                }
                mangas.Upsert(manga);
            }
        }

        public Manga Get(string url)
        {
            using (var database = Open())
            {
                return Mangas(database).FindOne(x => x.Url == url);
            }
        }

        public Manga Get(Manga manga) => Get(manga.Url);

        /// <summary>
        /// Takes the site's data into the stored copy and stores it; with no stored copy, stores
        /// nothing and returns true, so the caller stores the manga itself.
        /// </summary>
        public bool Sync(Manga manga)
        {
            var stored = Get(manga);
            if (stored == null)
            {
                return true;
            }
            stored.CopyRemoteData(manga);
            Upsert(stored);
            return false;
        }

        public List<Manga> GetHistory()
        {
            using (var database = Open())
            {
                return Mangas(database).FindAll().OrderByDescending(x => x.ReadedAt ?? DateTime.MinValue).ToList();
            }
        }

        public void RemoveHistory(Manga manga)
        {
            using (var database = Open())
            {
                Mangas(database).DeleteMany(x => x.Url == manga.Url);
            }
        }

        public void Bookmark(Manga manga)
        {
            manga.IsBookmark = true;
            Upsert(manga);
        }

        public void UnBookmark(Manga manga)
        {
            manga.IsBookmark = false;
            Upsert(manga);
        }

        public IList<Manga> GetListBookmark()
        {
            using (var database = Open())
            {
                return Mangas(database).Find(x => x.IsBookmark).ToList();
            }
        }

        public IList<Manga> GetMangas(IList<Guid> mangaIds)
        {
            using (var database = Open())
            {
                var mangas = Mangas(database);
                return mangaIds.Select(id => mangas.FindById(id)).Where(x => x != null).ToList();
            }
        }
    }
}

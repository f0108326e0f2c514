/*
 * Declares local storage of Manga records: upsert, lookup by URL or by an existing instance,
 * syncing chapters from the server, reading and removing history, bookmarking and unbookmarking,
 * and fetching several mangas by their Guid ids.
 */
using FentaVex.Core.Entities;
using System;
using System.Collections.Generic;

namespace FentaVex.Mobile.Services
{
    public interface ILocalService
    {
        void Upsert(Manga manga);
        Manga Get(string url);
        Manga Get(Manga manga);
        /// <summary>
        /// Update chapters from server.
        /// </summary>
        /// <returns>Empty returns true.</returns>
        bool Sync(Manga manga);
        List<Manga> GetHistory();
        void RemoveHistory(Manga manga);
        void Bookmark(Manga manga);
        void UnBookmark(Manga manga);
        IList<Manga> GetListBookmark();
        IList<Manga> GetMangas(IList<Guid> mangaIds);
    }
}

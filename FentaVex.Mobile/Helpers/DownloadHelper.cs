using FentaVex.Core.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Essentials;

namespace FentaVex.Mobile.Helpers
{
    /// <summary>
    /// Downloaded chapters live in the app data folder, one folder per manga named by its id, one
    /// sub folder per chapter named by its index.
    /// </summary>
    public static class DownloadHelper
    {
        static string DownloadFolder => Path.Combine(FileSystem.AppDataDirectory, "Downloads");

        public static string GetMangaSaveFolder(Manga manga) => Path.Combine(DownloadFolder, manga.Id.ToString());

        public static string GetChapterSaveFolder(Manga manga, Chapter chapter) =>
            Path.Combine(GetMangaSaveFolder(manga), chapter.Index.ToString());

        /// <summary>
        /// Ids of the manga that have a saved folder.
        /// </summary>
        public static IList<Guid> GetSavedMangaIds()
        {
            if (!Directory.Exists(DownloadFolder))
            {
                return new List<Guid>();
            }
            return Directory.GetDirectories(DownloadFolder)
                .Select(x => Guid.TryParse(Path.GetFileName(x), out var id) ? id : Guid.Empty)
                .Where(x => x != Guid.Empty)
                .ToList();
        }
    }
}

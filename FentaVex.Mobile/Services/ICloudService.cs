/*
 * Declares calls that send a bookmark flag by manga key, or a whole Manga.
 */
using FentaVex.Core.Entities;

namespace FentaVex.Mobile.Services
{
    public interface ICloudService
    {
        void ChangeBookmarkAsync(string mangaKey, bool isBookmark);
        void UpdateMangaAsync(Manga manga);
    }
}

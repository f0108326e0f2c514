using FentaVex.Core.Entities;

namespace FentaVex.Mobile.Services
{
    /// <summary>
    /// Both indexes accept -1, meaning the end of the chapter list, so one call can queue an
    /// open-ended range.
    /// </summary>
    public interface IDownloadManager
    {
        /// <summary>
        /// Cancel download
        /// </summary>
        /// <param name="manga"></param>
        void Cancel(Manga manga);
        /// <summary>
        /// Add a manga to queue for download
        /// </summary>
        /// <param name="manga"></param>
        /// <param name="fromIndex">-1 for end of chapter</param>
        /// <param name="toIndex">-1 for end of chapter</param>
        void Download(Manga manga, int fromIndex, int toIndex);
    }
}

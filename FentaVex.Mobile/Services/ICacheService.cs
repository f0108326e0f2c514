namespace FentaVex.Mobile.Services
{
    /// <summary>
    /// Returns void, so callers cannot learn when caching finishes or whether the download failed.
    /// </summary>
    public interface ICacheService
    {
        /// <summary>
        /// Download image from url and cache it.
        /// </summary>
        /// <param name="url"></param>
        void CacheImage(string url);
    }
}

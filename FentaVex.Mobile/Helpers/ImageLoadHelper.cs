/*
 * Shared hub that lets any code report an image URL that failed to load to every subscriber of
 * LoadImageFailed.
 */
using System;

namespace FentaVex.Mobile.Helpers
{
    public class ImageLoadHelper
    {
        private static ImageLoadHelper _instance;
        public static ImageLoadHelper Instance => _instance ?? (_instance = new ImageLoadHelper());

        public event Action<string> LoadImageFailed;

        public void RaiseLoadImageFail(string url)
        {
            LoadImageFailed?.Invoke(url);
        }
    }
}

/*
 * Keeps one shared cache of image sizes keyed by URL and turns them into display heights. Register
 * stores a size and raises SizeChanged only when the URL is new or its dimensions differ, so
 * listeners see each real change once. GetHeightRequest reads the cache and scales the height to
 * Sizes.DeviceWidth.
 */
using FentaVex.Mobile.Constants;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FentaVex.Mobile.Helpers
{
    public class SizeChangeEventArg
    {
        public SizeChangeEventArg(string url, Size newSize)
        {
            Url = url;
            NewSize = newSize;
        }

        public string Url { get; set; }
        public Size NewSize { get; set; }
    }

    public class ImageSizeHelper
    {
        private static ImageSizeHelper _instance;
        public static ImageSizeHelper Instance => _instance ?? (_instance = new ImageSizeHelper());

        private ImageSizeHelper()
        {
            _sizeDict = new Dictionary<string, Size>();
        }

        private Dictionary<string, Size> _sizeDict;

        public event Action<SizeChangeEventArg> SizeChanged;

        public static double GetHeightRequest(Size size)
        {
            if (size.Width != 0)
            {
                // Keeps the aspect ratio at full device width: an 800x1200 image with DeviceWidth
                // 400 gives 400*1200/800 = 600.
                return Sizes.DeviceWidth * size.Height / size.Width;
            }
            // A zero width would divide by zero, so 0 is returned to mean unknown.
            return 0;
        }

        public double GetHeightRequest(string url)
        {
            if (_sizeDict.ContainsKey(url))
            {
                return GetHeightRequest(_sizeDict[url]);
            }
            // An unregistered URL also gives 0.
            return 0;
        }

        public void Register(string url, Size size)
        {
            if (_sizeDict.ContainsKey(url))
            {
                var currentSize = _sizeDict[url];
                if (currentSize.Width != size.Width || currentSize.Height != size.Height)
                {
                    _sizeDict[url] = size;
                    RaiseEvent(url, size);
                }
            }
            else
            {
                _sizeDict[url] = size;
                RaiseEvent(url, size);
            }
        }

        private void RaiseEvent(string url, Size size)
        {
            SizeChanged?.Invoke(new SizeChangeEventArg(url, size));
        }
    }
}

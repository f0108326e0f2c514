/*
 * Bindable record pairing a remote URL with its local file path and a downloading flag; each
 * setter raises PropertyChanged through SetProperty only when the value changes.
 */
using Prism.Mvvm;

namespace FentaVex.Mobile.Models
{
    public class CachedUrlModel : BindableBase
    {
        private string _url;
        public string Url
        {
            get => _url;
            set => SetProperty(ref _url, value);
        }

        private string _localPath;
        public string LocalPath
        {
            get => _localPath;
            set => SetProperty(ref _localPath, value);
        }

        private bool _isDownloading;
        public bool IsDownloading
        {
            get => _isDownloading;
            set => SetProperty(ref _isDownloading, value);
        }
    }
}

/*
 * Bindable state for one displayed image: its URL, requested height and load and failure flags.
 */
using Prism.Mvvm;
using FentaVex.Mobile.Constants;

namespace FentaVex.Mobile.Models
{
    public class ImageInfo : BindableBase
    {
        private string _url;
        public string Url
        {
            get => _url;
            set => SetProperty(ref _url, value);
        }

        private double _heightRequest;
        public double HeightRequest
        {
            // A stored height of zero or less reads as two thirds of Sizes.DeviceHeight, so an
            // unsized image still gets room.
            get => _heightRequest > 0 ? _heightRequest : Sizes.DeviceHeight * 2 / 3;
            set => SetProperty(ref _heightRequest, value);
        }

        private bool _loaded;
        public bool Loaded
        {
            get => _loaded;
            set => SetProperty(ref _loaded, value);
        }

        private bool _failed;

        public bool Failed
        {
            get => _failed;
            set => SetProperty(ref _failed, value);
        }

        public void RaiseUrlChanged()
        {
            // Notifies Url bindings without assigning a value, since SetProperty stays silent for
            // an unchanged value.
            RaisePropertyChanged(nameof(Url));
        }
    }
}

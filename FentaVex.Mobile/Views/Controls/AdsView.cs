using Xamarin.Forms;

namespace FentaVex.Mobile.Views.Controls
{
    /// <summary>
    /// A place for a banner ad of one size; the platform's renderer fills it.
    /// </summary>
    public class AdsView : ContentView
    {
        public enum Sizes
        {
            Standardbanner,
            LargeBanner,
            MediumRectangle,
            FullBanner,
            Leaderboard,
            SmartBannerPortrait
        }

        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(nameof(Size), typeof(Sizes), typeof(AdsView), Sizes.Standardbanner);

        public Sizes Size
        {
            get => (Sizes)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }
    }
}

using FentaVex.Mobile.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FentaVex.Mobile.Helpers
{
    /// <summary>
    /// The user's settings, kept in the device preferences so they survive a restart.
    /// </summary>
    public static class AppSettings
    {
        public static Language Language
        {
            get => (Language)Preferences.Get(nameof(Language), (int)Language.System);
            set => Preferences.Set(nameof(Language), (int)value);
        }

        /// <summary>
        /// Name of the website Discover opens with; null until one is chosen.
        /// </summary>
        public static string DefaultWebsite
        {
            get => Preferences.Get(nameof(DefaultWebsite), null);
            set => Preferences.Set(nameof(DefaultWebsite), value);
        }

        public static PreloadMode PreloadMode
        {
            get => (PreloadMode)Preferences.Get(nameof(PreloadMode), (int)PreloadMode.WifiOnly);
            set => Preferences.Set(nameof(PreloadMode), (int)value);
        }

        public static Color ReadPanelBackground
        {
            get => Color.FromHex(Preferences.Get(nameof(ReadPanelBackground), "#000000"));
            set => Preferences.Set(nameof(ReadPanelBackground), value.ToHex());
        }
    }
}

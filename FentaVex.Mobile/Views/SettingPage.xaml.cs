/*
 * Code-behind for a Xamarin.Forms page with compiled XAML, exposing its binding context as a typed
 * view model.
 */
using FentaVex.Mobile.ViewModels;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingPage {

        /// <summary>
        /// Yields null whenever the binding context is unset or not a SettingPageViewModel, because
        /// it uses an "as" cast.
        /// </summary>
        SettingPageViewModel ViewModel => BindingContext as SettingPageViewModel;

        public SettingPage() {
            InitializeComponent();
        }

    }
}

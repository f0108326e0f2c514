/*
 * A XAML-compiled page whose touch-completion handler calls NextSelectionStatus on the
 * SelectableGenre bound to the touched element.
 */
using FentaVex.Mobile.Models;
using FentaVex.Mobile.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MangaReaderFilterPage : ContentPage {
        public MangaReaderFilterPage() {
            InitializeComponent();
        }
        void TouchEff_Completed(VisualElement sender, TouchCompletedEventArgs args) {
            // Any other binding context, or none, makes this null, so the touch is ignored.
            var item = sender.BindingContext as SelectableGenre;
            if (item != null) item.NextSelectionStatus();
        }
    }
}

/*
 * Code-behind for a filter page whose touch handler advances the selection status of whichever
 * genre item the user taps.
 */
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NettruyenFilterPage : ContentPage
    {
        public NettruyenFilterPage()
        {
            InitializeComponent();
        }

        private void TouchEff_Completed(VisualElement sender, TouchCompletedEventArgs args)
        {
            // Taps on elements whose binding context is not a SelectableGenre are ignored, and the
            // next status comes from the genre's own method.
            if (sender.BindingContext is Models.SelectableGenre selectableGenre)
            {
                selectableGenre.NextSelectionStatus();
            }
        }
    }
}

/*
 * Forwards taps on filter items and completed touches on genre elements to the view model's
 * FilterCommand, passing the tapped item or the touched element's binding context.
 */
using FentaVex.Core.Helpers;
using FentaVex.Mobile.ViewModels;

using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterPage : ContentPage
    {
        /// <summary>
        /// Null when the binding context is not a FilterPageViewModel, so both handlers then skip
        /// the command.
        /// </summary>
        private FilterPageViewModel ViewModel => BindingContext as FilterPageViewModel;

        public FilterPage()
        {
            InitializeComponent();
        }

        void CustomFlexLayout_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ViewModel?.FilterCommand.TryExecute(e.Item);
        }

        void TouchGenre_Completed(object sender, TouchCompletedEventArgs args)
        {
            ViewModel?.FilterCommand.TryExecute((sender as VisualElement)!.BindingContext);
        }
    }
}

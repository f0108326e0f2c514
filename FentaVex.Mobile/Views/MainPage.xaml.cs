/*
 * Code-behind for the app's main page that opens a tapped website through the view model's
 * ShowWebsiteCommand and asks the user to confirm before a back press at the root of the Detail
 * navigation closes the app. Website taps arrive from two handlers, a flex layout item tap and a
 * touch-effect completion.
 */
using Prism.Services;
using FentaVex.Core.Entities;
using FentaVex.Core.Helpers;
using FentaVex.Mobile.Resources;
using FentaVex.Mobile.Services;
using FentaVex.Mobile.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage
    {
        readonly IPageDialogService _dialogService;
        readonly IApplicationService _applicationService;
        /// <summary>
        /// Null when the binding context is not a MainPageViewModel, so the handlers then do
        /// nothing.
        /// </summary>
        MainPageViewModel? ViewModel => BindingContext as MainPageViewModel;

        public MainPage(IPageDialogService dialogService, IApplicationService applicationService)
        {
            InitializeComponent();
            _dialogService = dialogService;
            _applicationService = applicationService;
        }

        void SourceHeader_Tapped(object sender, System.EventArgs e)
        {
        }

        void CustomFlexLayout_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // Items that are not a Website are ignored.
            if (e.Item is Website website)
            {
                ViewModel?.ShowWebsiteCommand.TryExecute(website);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // A count of one means Detail shows its root page, so going back would leave the app.
            if (Detail.Navigation.NavigationStack.Count == 1)
            {
                _dialogService.DisplayAlertAsync(StringResources.ExitAppPrompt_Title,
                    StringResources.ExitAppPrompt_Message, StringResources.ExitAppPrompt_Yes,
                    StringResources.ExitAppPrompt_No)
                    .ContinueWith(result =>
                    {
                        // True when the user chose the Yes button.
                        if (result.Result)
                        {
                            _applicationService.ExitApp();
                        }
                    });
                // Consumes the press at once; the app exits later only if the user confirms.
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }

        private void WebsiteTouched_Completed(Xamarin.Forms.VisualElement sender, TouchCompletedEventArgs args)
        {
            // The website comes from the touched element's binding context, not from the event
            // arguments.
            var selectedWebsite = sender.BindingContext as Website;
            if (selectedWebsite != null)
            {
                ViewModel?.ShowWebsiteCommand.TryExecute(selectedWebsite);
            }
        }
    }
}

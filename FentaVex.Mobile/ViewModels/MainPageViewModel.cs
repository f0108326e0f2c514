/*
 * Backs the main menu. It lists the websites exposed by the website provider, shows the app
 * version, and offers commands to open a website, rate the app, or run MangaReactCommand, which
 * shows a dialog and then opens a store page. Picking a website stores its name as the default and
 * then navigates to a discover page for it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using FentaVex.Core.Entities;
using FentaVex.Core.Services;
using FentaVex.Mobile.Models;
using FentaVex.Mobile.Services;
using FentaVex.Mobile.Helpers;
using StringResources = FentaVex.Mobile.Resources.StringResources;
using Xamarin.Essentials;

namespace FentaVex.Mobile.ViewModels
{
    public class MainPageViewModel : ViewModelBase
    {
        #region Properties

        List<NavigationItem> _navigationItems;
        public List<NavigationItem> NavigationItems { get => _navigationItems; set => SetProperty(ref _navigationItems, value); }

        readonly IWebsiteProvider _websiteProvider;

        readonly IApplicationService _applicationService;

        IList<Website> _websites;
        public IList<Website> Websites { get => _websites; set => SetProperty(ref _websites, value); }

        public string AppVersion { get; set; }

        #endregion

        #region Commands

        public ICommand ShowWebsiteCommand { get; }

        public ICommand RateAppCommand { get; }

        public ICommand MangaReactCommand { get; }

        #endregion

        public MainPageViewModel(INavigationService navigationService, IWebsiteProvider websiteProvider, IApplicationService applicationService)
            : base(navigationService)
        {
            _websiteProvider = websiteProvider;
            _applicationService = applicationService;
            RateAppCommand = new DelegateCommand(RateApp);
            MangaReactCommand = new DelegateCommand(OpenMangaReact);
            ShowWebsiteCommand = new DelegateCommand<Website>(ShowWebsite);

            // The version is read once here. AppVersion is a plain property with no change
            // notification, so a later assignment would not reach the view.
            AppVersion = VersionTracking.CurrentVersion;
        }

        void RateApp()
        {
            _applicationService.OpenStore();
        }

        /// <summary>
        /// The dialog has a single action button, so awaiting it only waits for it to be dismissed.
        /// The store page is opened afterwards in every case.
        /// </summary>
        async void OpenMangaReact()
        {
            await PageDialogService.DisplayAlertAsync(StringResources.MangaReact_Dialog_Title, StringResources.MangaReact_Dialog_Message, StringResources.MangaReact_Dialog_Action);
            _applicationService.OpenMangaReactStore();
        }

        void ShowWebsite(Website website)
        {
            if (website != null)
            {
                // The name is saved before navigating. A null website does nothing at all.
                AppSettings.DefaultWebsite = website.Name;
                // The path puts the discover page inside a navigation page, and the chosen website
                // goes along as the "website" parameter.
                NavigationService.NavigateAsync("NavigationPage/DiscoverPage", new NavigationParameters()
                {
                    {"website",website },
                });
            }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            // The provider's list reference is assigned as is when the page is initialised, so the
            // view binds to the same list the provider exposes.
            Websites = _websiteProvider.Websites;
        }
    }
}

/*
 * Starts a Prism application on a Unity container for Xamarin.Forms. The constructors hand an
 * optional platform initializer to the base class. Prism calls RegisterTypes before OnInitialized,
 * so every service and page is registered before the first navigation. OnInitialized loads the
 * XAML, applies the saved display language and opens the starting page stack. SetDisplayLanguage
 * turns a Language setting into a culture for the current thread and for the string resources.
 * When the app sleeps, cookies held by the shared HTTP handler are handed to a helper that saves
 * them.
 */
using System;
using System.Globalization;
using System.Threading;
using Prism.Ioc;
using Prism.Unity;
using FentaVex.Core.Net;
using FentaVex.Core.Services;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Models;
using FentaVex.Mobile.Resources;
using FentaVex.Mobile.Services;
using FentaVex.Mobile.ViewModels;
using FentaVex.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Passes a null initializer, so no platform initializer registers services with the
        /// container.
        /// </summary>
        public App() : this(null)
        {
        }

        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        protected override async void OnInitialized()
        {
            InitializeComponent();

            // Applied before the first navigation so the opening page's strings come from the
            // chosen culture.
            SetDisplayLanguage(AppSettings.Language);

            // Each path segment must be a navigation key registered in RegisterTypes. The path
            // builds MainPage hosting a NavigationPage whose root is DiscoverPage.
            await NavigationService.NavigateAsync("MainPage/NavigationPage/DiscoverPage");
        }

        /// <summary>
        /// The platform's initializer has already registered what the phone hands in
        /// (IApplicationService, IAdsService, IAnalyticsService, ICacheService).
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The downloader's services are registered by a public static method that can be
            // called with any container registry.
            RegisterTypesForDownloader(containerRegistry);
            // Inside this namespace, the Services qualifier resolves to FentaVex.Mobile.Services.
            // Each singleton is created once per container and shared by everything that resolves
            // it.
            containerRegistry.RegisterSingleton<Services.ISyncService, SyncService>();
            containerRegistry.RegisterSingleton<IDownloadManager, DownloadManager>();

            // RegisterForNavigation uses the page type's name as its navigation key.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<MainPage, MainPageViewModel>();
            containerRegistry.RegisterForNavigation<DiscoverPage, DiscoverPageViewModel>();
            containerRegistry.RegisterForNavigation<SearchPage, SearchPageViewModel>();
            containerRegistry.RegisterForNavigation<FilterPage, FilterPageViewModel>();
            containerRegistry.RegisterForNavigation<NettruyenFilterPage, NettruyenFilterPageViewModel>();
            containerRegistry.RegisterForNavigation<MangaReaderFilterPage, MangaReaderFilterPageViewModel>();
            containerRegistry.RegisterForNavigation<MangaPage, MangaPageViewModel>();
            containerRegistry.RegisterForNavigation<ChapterListPage, ChapterListPageViewModel>();
            containerRegistry.RegisterForNavigation<ReadMangaPage, ReadMangaPageViewModel>();
            containerRegistry.RegisterForNavigation<DownloadPage, DownloadPageViewModel>();
            containerRegistry.RegisterForNavigation<DownloadedPage, DownloadedPageViewModel>();
            containerRegistry.RegisterForNavigation<BookmarkPage, BookmarkPageViewModel>();
            // The view model is named explicitly, because HistoryViewModel does not follow the
            // Page/PageViewModel naming used by the other pairs.
            containerRegistry.RegisterForNavigation<HistoryPage, HistoryViewModel>();
            containerRegistry.RegisterForNavigation<SettingPage, SettingPageViewModel>();
            containerRegistry.RegisterForNavigation<WebViewPage, WebViewPageViewModel>();
            containerRegistry.RegisterForNavigation<AdsPage, AdsPageViewModel>();
        }

        public static void RegisterTypesForDownloader(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IWebsiteProvider, WebsiteProvider>();
            containerRegistry.RegisterSingleton<ILocalService, LocalService>();
        }
        /// <summary>
        /// Set app display language
        /// </summary>
        /// <param name="language"><seealso cref="Language"/></param>
        public static void SetDisplayLanguage(Language language)
        {
            // Stays null for any Language value other than System, VI or EN.
            CultureInfo ci = null;

            switch (language)
            {
                // InstalledUICulture is the culture of the operating system installation, not
                // necessarily the user's current preference.
                case Language.System:
                    ci = CultureInfo.InstalledUICulture;
                    break;
                case Language.VI:
                    ci = new CultureInfo("vi");
                    break;
                case Language.EN:
                    ci = new CultureInfo("en");
                    break;
            }

            // Only the UI culture changes here. CurrentCulture, which drives number and date
            // formatting, is left as it was.
            Thread.CurrentThread.CurrentUICulture = ci;
            // Set alongside the thread culture so resource lookups use the chosen language even
            // where they don't follow the current thread.
            StringResources.Culture = ci;
        }

        protected override void OnResume()
        {
            // Adds nothing to the base behaviour.
            base.OnResume();
        }

        protected override void OnSleep()
        {
            // Cookies are passed to the helper each time the app goes to the background.
            base.OnSleep();
            // Passes null to Save when no HttpClientHandler has been created yet.
            CookieContainterHelper.Save(HttpClientHelper.HttpClientHandler?.CookieContainer);
        }
    }
}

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
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile
{
    [XamlFilePath("App.xaml")]
    public partial class App : PrismApplication
    {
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

            await NavigationService.NavigateAsync("MainPage/NavigationPage/DiscoverPage");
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

            Thread.CurrentThread.CurrentUICulture = ci;
            // Set alongside the thread culture so resource lookups use the chosen language even
            // where they don't follow the current thread.
            StringResources.Culture = ci;
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            // Passes null to Save when no HttpClientHandler has been created yet.
            CookieContainterHelper.Save(HttpClientHelper.HttpClientHandler?.CookieContainer);
        }
    }
}

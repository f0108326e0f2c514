/*
 * Backs the settings screen, where display language, default website and preload mode are edited
 * and each change is written straight to AppSettings. The constructor reads the current values
 * into backing fields. The property setters then save a change through their callbacks when the
 * user picks a value. Clearing the cache runs on a worker thread and shows a toast when it
 * finishes.
 */
using Prism.Commands;
using Prism.Navigation;
using FentaVex.Core.Entities;
using FentaVex.Core.Services;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Models;
using FentaVex.Mobile.Resources;
using FentaVex.Mobile.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FentaVex.Mobile.ViewModels
{
    /// <summary>
    /// The language and preload lists are fixed in the constructor, while the website list comes
    /// from the website provider.
    /// </summary>
    public class SettingPageViewModel : ViewModelBase
    {
        private List<LanguageItem> _languages;
        private LanguageItem _selectedLanguage;
        private List<Website> _websites;
        private Website _defaultWebsite;
        private readonly IWebsiteProvider _websiteProvider;
        private readonly IApplicationService _applicationService;
        private PreloadMode _preloadMode;

        public List<LanguageItem> Languages
        {
            get => _languages;
            set => SetProperty(ref _languages, value);
        }

        public LanguageItem SelectedLanguage
        {
            get => _selectedLanguage;
            set => SetProperty(ref _selectedLanguage, value, () => ChangeLanguage());
        }

        public List<Website> Websites
        {
            get => _websites;
            set => SetProperty(ref _websites, value);
        }

        public Website DefaultWebsite
        {
            get => _defaultWebsite;
            set => SetProperty(ref _defaultWebsite, value, () => ChangeDefaultWebsite());
        }

        public List<PreloadMode> PreloadModes { get; set; }

        public PreloadMode PreloadMode
        {
            get => _preloadMode;
            set => SetProperty(ref _preloadMode, value, () => ChangePreloadMode());
        }

        public ICommand ClearCacheCommand { get; }

        /// <summary>
        /// Stored selections are written to backing fields, not properties, so the change callbacks
        /// do not run during construction. This matters most for the language, whose callback would
        /// navigate.
        /// </summary>
        public SettingPageViewModel(INavigationService navigationService, IWebsiteProvider websiteProvider, IApplicationService applicationService) 
            : base(navigationService)
        {
            _websiteProvider = websiteProvider;
            _applicationService = applicationService;
            ClearCacheCommand = new DelegateCommand(ClearCache);
            Languages = new List<LanguageItem>
            {
                new LanguageItem(Language.System, "System"),
                new LanguageItem(Language.EN, "English"),
                new LanguageItem(Language.VI, "Tiếng Việt"),
            };
            var currentLanguage = AppSettings.Language;
            // First throws if the stored language is not one of the three listed.
            _selectedLanguage = Languages.First(x => x.Language == currentLanguage);
            Websites = _websiteProvider.Websites;
            var defaultWebsiteName = AppSettings.DefaultWebsite;
            // This stays null when no website matches the saved name, and ChangeDefaultWebsite
            // ignores null.
            _defaultWebsite = Websites.FirstOrDefault(x => x.Name == defaultWebsiteName);
            PreloadModes = new List<PreloadMode>
            {
                PreloadMode.Always,
                PreloadMode.WifiOnly,
                PreloadMode.Disable,
            };
            _preloadMode = AppSettings.PreloadMode;
        }

        /// <summary>
        /// The toast appears only after the clear has finished on the thread pool, and the UI
        /// thread is not blocked meanwhile.
        /// </summary>
        private async void ClearCache()
        {
            await Task.Run(() =>
            {
                _applicationService.ClearCache();
            });
            _applicationService.ShowShortTimeToast(StringResources.ClearCache_Message);
        }

        /// <summary>
        /// Acts only when the chosen language differs from the saved one. The absolute navigation
        /// path rebuilds the page stack so the pages are created again in the new language.
        /// </summary>
        private void ChangeLanguage()
        {
            if (SelectedLanguage != null && AppSettings.Language != SelectedLanguage.Language)
            {
                AppSettings.Language = SelectedLanguage.Language;
                App.SetDisplayLanguage(SelectedLanguage.Language);
                NavigationService.NavigateAsync("/MainPage/NavigationPage/SettingPage");
            }
        }

        /// <summary>
        /// Saves the website by name, which the constructor later uses to find it again.
        /// </summary>
        private void ChangeDefaultWebsite()
        {
            if (DefaultWebsite != null)
            {
                AppSettings.DefaultWebsite = DefaultWebsite.Name;
            }
        }

        /// <summary>
        /// Saves to the same setting that the reading page checks before preloading images.
        /// </summary>
        private void ChangePreloadMode()
        {
            AppSettings.PreloadMode = PreloadMode;
        }
    }
}

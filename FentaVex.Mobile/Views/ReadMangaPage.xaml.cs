/*
 * Code-behind for a manga reading page: it builds the item templates for the vertical list,
 * chapter list and carousel, then shows and hides overlay panels in response to taps, scrolls and
 * pinches. ShowHeaderFooter and HideHeaderFooter keep the header and footer in the opposite state
 * to the show-navigation button, and each returns early when that state is already set. Scrolling
 * either view, or opening settings or the chapter list, hides the header and footer. A chosen
 * background colour goes to the reading panel and to AppSettings, which the constructor reads
 * back.
 */
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Services;
using FentaVex.Mobile.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadMangaPage : ContentPage
    {
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Null when the binding context is not a ReadMangaPageViewModel; the chapter button
        /// handler dereferences it, so the context must be set before that button is used.
        /// </summary>
        private ReadMangaPageViewModel ViewModel => BindingContext as ReadMangaPageViewModel;

        public ReadMangaPage(IAnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;

            InitializeComponent();

            // The item templates are built by the page's template builders.
            VerticalList.ItemTemplate = new DataTemplate(new ImageItemTemplate { parentValues = new object[] { VerticalList, this } }.LoadDataTemplate);
            ChapterListView.ItemTemplate = CreateChapterTemplate();
            // The selector picks a template per item, so one carousel can mix page images with the
            // next-chapter and loading markers.
            CarouselImages.ItemTemplate = new CarouselTemplateSelector
            {
                Page = new DataTemplate(CreatePageTemplate),
                NextChapter = new DataTemplate(CreateNextChapterTemplate),
                Loading = new DataTemplate(CreateLoadingTemplate)
            };

            ReadPanel.BackgroundColor = AppSettings.ReadPanelBackground;

            // Starts with the bars shown and the show button hidden; if the XAML already made the
            // header visible, the early return leaves the layout as declared.
            ShowHeaderFooter();
        }

        /// <summary>
        /// The vertical list's item builder; it looks up its converter in the parents it is given.
        /// </summary>
        private sealed partial class ImageItemTemplate
        {
            internal object[] parentValues;
        }

        /// <summary>
        /// Carousel items are image addresses, and the view model's markers for the last page and
        /// for pages still loading.
        /// </summary>
        private sealed class CarouselTemplateSelector : DataTemplateSelector
        {
            public DataTemplate Page { get; set; }
            public DataTemplate NextChapter { get; set; }
            public DataTemplate Loading { get; set; }

            /// <summary>
            /// Both sides are typed string, so == compares contents. A non-string item becomes null
            /// through the as cast, and any item matching neither marker gets the Page template.
            /// </summary>
            protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
                item as string == ReadMangaPageViewModel.LastPage ? NextChapter
                : item as string == ReadMangaPageViewModel.LoadingPage ? Loading
                : Page;
        }

        void CloseSettingButton_Clicked(object sender, EventArgs e)
        {
            SettingPanel.IsVisible = false;
        }

        void SettingIcon_Tapped(object sender, EventArgs e)
        {
            // The header and footer are hidden even when this tap closes the settings panel.
            this.HideHeaderFooter();
            SettingPanel.IsVisible = !SettingPanel.IsVisible;
        }

        void BackgroundButton_Clicked(object sender, EventArgs e)
        {
            if (sender is Button button)
            {
                ReadPanel.BackgroundColor = button.BackgroundColor;
                // Storing the colour here lets the next page instance apply it in its constructor.
                AppSettings.ReadPanelBackground = button.BackgroundColor;
            }
        }

        void ShowNavigationButton_Clicked(object sender, EventArgs e)
        {
            this.ShowHeaderFooter();
        }

        void ShowHeaderFooter()
        {
            if (Header.IsVisible)
                return;

            ShowNavigationBarButton.IsVisible = false;
            Header.IsVisible = true;
            Footer.IsVisible = true;
        }

        void HideHeaderFooter()
        {
            if (!Header.IsVisible)
                return;

            Header.IsVisible = false;
            Footer.IsVisible = false;
            ShowNavigationBarButton.IsVisible = true;
        }

        /// <summary>
        /// The delay is in milliseconds, and there is no cancellation, so the hide runs after the
        /// wait even if the bars were shown again in the meantime.
        /// </summary>
        async void HideHeaderFooterAfter(int delay)
        {
            await Task.Delay(delay);
            this.HideHeaderFooter();
        }

        void GoBackButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void ShowChapterButton_Clicked(object sender, EventArgs e)
        {
            _analyticsService.LogEvent("ReadManga ShowChapterList");

            HideHeaderFooter();
            ChapterPanelContainer.IsVisible = true;
            // The panel starts 250 units to the left and slides to 0 over 250 ms; the discarded
            // task lets the handler return without waiting.
            ChapterPanel.TranslationX = -250;
            _ = ChapterPanel.TranslateTo(0, 0, 250);
            // This brings the current chapter to the centre of the list without animation.
            ChapterListView.ScrollTo(ViewModel.CurrentChapter, null, ScrollToPosition.Center, false);
        }

        void CollectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            HideHeaderFooter();
        }

        void CarouselImages_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            HideHeaderFooter();
        }

        void CloseChapterListButotn_Tapped(object sender, EventArgs e)
        {
            ChapterPanelContainer.IsVisible = false;
        }

        async void ChapterList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ChapterPanelContainer.IsVisible)
            {
                // The 250 ms wait matches the slide-in duration; a selection made while the panel
                // is hidden does nothing here.
                await Task.Delay(250);
                ChapterPanelContainer.IsVisible = false;
            }
        }

        void PinchToZoomContainer_PinchEnded(double scale)
        {
            // Swiping comes back only if the pinch ends at scale 1 or below, e.g. ending at 1.8
            // keeps it off and ending at 1.0 turns it on.
            CarouselImages.IsSwipeEnabled = scale <= 1;
        }

        void PinchToZoomContainer_PinchStarted(double scale)
        {
            CarouselImages.IsSwipeEnabled = false;
        }
    }
}

/*
 * Code-behind for a discovery screen that attaches an item template to the website list and keeps
 * the toolbar in step with the view model's selected website. When the view model reports a change
 * to SelectedWebsite, the toolbar is rebuilt from scratch with web view, search and filter icons
 * plus one overflow entry per extra list of that website. A button handler logs an analytics event
 * and returns the manga list to its start.
 */
using System;
using FentaVex.Mobile.ViewModels;
using FentaVex.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiscoverPage : ContentPage
    {
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Null whenever BindingContext is unset or of another type, which is why the handler uses
        /// null-conditional access.
        /// </summary>
        private DiscoverPageViewModel ViewModel => BindingContext as DiscoverPageViewModel;

        public DiscoverPage(IAnalyticsService analyticsService)
        {
            InitializeComponent();
            // Must follow InitializeComponent, since WebsiteList is created there; root = this
            // gives each item's bindings a way back to the page.
            BindableLayout.SetItemTemplate(WebsiteList, new DataTemplate(new WebsiteItemTemplate { root = this }.LoadDataTemplate));
            _analyticsService = analyticsService;
            // Subscribes only if BindingContext is already a DiscoverPageViewModel at
            // construction.
            if (ViewModel is not null)
            {
                ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.SelectedWebsite))
            {
                var website = ViewModel?.SelectedWebsite;
                // Clearing first stops repeated selections from piling up toolbar items.
                ToolbarItems.Clear();
                ToolbarItem toolbarItem = new()
                {
                    IconImageSource = "ic_web",
                    Command = ViewModel?.ShowWebViewCommand
                };
                ToolbarItems.Add(toolbarItem);
                toolbarItem = new()
                {
                    IconImageSource = "ic_search",
                    Command = ViewModel?.SearchCommand
                };
                ToolbarItems.Add(toolbarItem);
                toolbarItem = new()
                {
                    IconImageSource = "ic_filter",
                    Command = ViewModel?.FilterCommand
                };
                ToolbarItems.Add(toolbarItem);

                // A website with no extra lists gets only web view, search and filter. An empty
                // list adds nothing either.
                if (website?.OtherMangaLists is not null)
                {
                    // Each list becomes an overflow item that passes itself as the command
                    // parameter; a website with two lists ends with three icons and two overflow
                    // entries.
                    foreach (var quickUrl in website.OtherMangaLists)
                    {
                        toolbarItem = new()
                        {
                            Text = quickUrl.Name,
                            Order = ToolbarItemOrder.Secondary,
                            Command = ViewModel?.OpenQuickUrlCommand,
                            CommandParameter = quickUrl
                        };
                        ToolbarItems.Add(toolbarItem);
                    }
                }
            }
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void CollectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
        }

        /// <summary>
        /// The website list's item builder; its bindings reach the view model through root.
        /// </summary>
        private sealed partial class WebsiteItemTemplate
        {
            internal DiscoverPage root;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            _analyticsService.LogEvent("discover_scroll_top");
            // Jumps to the first item without animation, after the event is logged.
            MangaCollectionView.ScrollTo(0, position: ScrollToPosition.Start, animate: false);
        }
    }
}

/*
 * Page code-behind that forwards taps on chapters, genres and authors to commands on the view
 * model found in its binding context.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FentaVex.Core.Entities;
using FentaVex.Mobile.ViewModels;
using FentaVex.Core.Helpers;
using Xamarin.Essentials;
using FentaVex.Mobile.Services;

namespace FentaVex.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MangaPage : ContentPage
    {
        /// <summary>
        /// Re-read on every access, so it yields null while the binding context is unset or of
        /// another type, and each handler's null-conditional call then ignores the tap.
        /// </summary>
        private MangaPageViewModel ViewModel => BindingContext as MangaPageViewModel;
        private readonly IAnalyticsService _analyticsService;

        public MangaPage(IAnalyticsService analyticsService)
        {
            InitializeComponent();
            _analyticsService = analyticsService;
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Items that are not a Chapter are passed to the command as null.
            ViewModel?.ReadChaptercommand.TryExecute(e.Item as Chapter);
        }

        private void Genre_Tapped(object sender, EventArgs e)
        {
            // A plain tap event carries no item, so the tapped element's own binding context is
            // taken as the genre.
            if (sender is Element view)
                ViewModel?.ShowGenreCommand.TryExecute(view.BindingContext);
        }

        private void GenreFlexLayout_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ViewModel?.ShowGenreCommand.TryExecute(e.Item);
        }

        private void AuthorFlexLayout_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ViewModel?.ShowAuthorCommand.TryExecute(e.Item);
        }
    }
}

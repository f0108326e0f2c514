namespace FentaVex.Mobile.Views
{
	public partial class ReadMangaPage : global::Xamarin.Forms.ContentPage
	{
		private sealed partial class t
		{
			internal object LoadDataTemplate()
			{
				// Children share one cell and stack in insertion order, so the reload button,
				// added last, draws above the image.
				var grid = new global::Xamarin.Forms.Grid
				{
					Margin = new global::Xamarin.Forms.Thickness(0),
					Padding = new global::Xamarin.Forms.Thickness(0)
				};

				// Resolved once when the template is built, nearest ancestor resource first, then
				// the application resources; if neither has it, the converter stays null and the
				// spinner bindings pass Loaded through uninverted.
				object invertBoolean = null;
				foreach (var parent in parentValues)
				{
					if (parent is global::Xamarin.Forms.VisualElement element
						&& element.Resources != null
						&& element.Resources.TryGetValue("InvertBoolean", out invertBoolean))
					{
						break;
					}
				}
				if (invertBoolean == null)
				{
					global::Xamarin.Forms.Application.Current?.Resources?.TryGetValue("InvertBoolean", out invertBoolean);
				}
				var invertBooleanConverter = invertBoolean as global::Xamarin.Forms.IValueConverter;

				var activityIndicator = new global::Xamarin.Forms.ActivityIndicator
				{
					HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center,
					VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center
				};
				// The spinner runs and shows only while Loaded is false, so it disappears once the
				// image arrives.
				activityIndicator.SetBinding(global::Xamarin.Forms.ActivityIndicator.IsRunningProperty,
					new global::Xamarin.Forms.Binding("Loaded", global::Xamarin.Forms.BindingMode.OneWay, invertBooleanConverter));
				activityIndicator.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty,
					new global::Xamarin.Forms.Binding("Loaded", global::Xamarin.Forms.BindingMode.OneWay, invertBooleanConverter));
				grid.Children.Add(activityIndicator);

				var image = new global::Xamarin.Forms.Image
				{
					Aspect = global::Xamarin.Forms.Aspect.AspectFit,
					VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center,
					WidthRequest = global::FentaVex.Mobile.Constants.Sizes.DeviceWidth
				};
				image.SetBinding(global::Xamarin.Forms.VisualElement.HeightRequestProperty,
					new global::Xamarin.Forms.Binding("HeightRequest", global::Xamarin.Forms.BindingMode.OneWay));
				image.SetBinding(global::Xamarin.Forms.Image.SourceProperty,
					new global::Xamarin.Forms.Binding("Url"));

				// The trigger reads ReadMode from the page view model, not the item, because the
				// item context has no read mode; the 4-unit bottom gap separates pages only in
				// vertical mode.
				var readModeTrigger = new global::Xamarin.Forms.DataTrigger(typeof(global::Xamarin.Forms.Image))
				{
					Binding = new global::Xamarin.Forms.Binding("ReadMode",
						source: new global::Xamarin.Forms.RelativeBindingSource(
							global::Xamarin.Forms.RelativeBindingSourceMode.FindAncestorBindingContext,
							typeof(global::FentaVex.Mobile.ViewModels.ReadMangaPageViewModel))),
					Value = global::FentaVex.Core.Common.ReadMode.Scroll
				};
				readModeTrigger.Setters.Add(new global::Xamarin.Forms.Setter
				{
					Property = global::Xamarin.Forms.View.MarginProperty,
					Value = new global::Xamarin.Forms.Thickness(0, 0, 0, 4)
				});
				image.Triggers.Add(readModeTrigger);
				grid.Children.Add(image);

				var reloadButton = new global::Xamarin.Forms.Button
				{
					HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center,
					Text = "Reload",
					VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center
				};
				reloadButton.SetDynamicResource(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, "ColorPrimary");
				// The command lives on the page view model, found by walking up to the ancestor
				// whose binding context is ReadMangaPageViewModel.
				reloadButton.SetBinding(global::Xamarin.Forms.Button.CommandProperty,
					new global::Xamarin.Forms.Binding("ReloadImageCommand",
						source: new global::Xamarin.Forms.RelativeBindingSource(
							global::Xamarin.Forms.RelativeBindingSourceMode.FindAncestorBindingContext,
							typeof(global::FentaVex.Mobile.ViewModels.ReadMangaPageViewModel))));
				// The whole item is passed as the parameter so the command knows which page to
				// reload.
				reloadButton.SetBinding(global::Xamarin.Forms.Button.CommandParameterProperty,
					new global::Xamarin.Forms.Binding("."));
				reloadButton.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty,
					new global::Xamarin.Forms.Binding("Failed"));
				reloadButton.SetDynamicResource(global::Xamarin.Forms.Button.TextColorProperty, "ColorOnPrimary");
				grid.Children.Add(reloadButton);

				return grid;
			}
		}
	}
}

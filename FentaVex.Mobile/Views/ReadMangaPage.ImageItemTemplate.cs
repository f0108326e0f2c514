/*
 * Builds the view for one image of the reader. A grid stacks three things: a spinner shown while
 * the item is not Loaded, the image sized by the item's HeightRequest, and a Reload button. The
 * button is shown when the item Failed and calls the page view model's ReloadImageCommand with the
 * item.
 */
using FentaVex.Core.Common;
using FentaVex.Mobile.Constants;
using FentaVex.Mobile.ViewModels;
using Xamarin.Forms;

namespace FentaVex.Mobile.Views
{
	public partial class ReadMangaPage : ContentPage
	{
		private sealed partial class ImageItemTemplate
		{
			internal object LoadDataTemplate()
			{
				var grid = new Grid
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0)
				};

				// "InvertBoolean" is searched for in the parents' resources, in the order
				// parentValues yields them, and the first hit is taken; after that the
				// application's resources are searched.
				object invertBoolean = null;
				foreach (var parent in parentValues)
				{
					if (parent is VisualElement element
						&& element.Resources != null
						&& element.Resources.TryGetValue("InvertBoolean", out invertBoolean))
					{
						break;
					}
				}
				// If neither place holds it, the converter stays null and the two spinner bindings
				// use Loaded as it is.
				if (invertBoolean == null)
				{
					Application.Current?.Resources?.TryGetValue("InvertBoolean", out invertBoolean);
				}
				var invertBooleanConverter = invertBoolean as IValueConverter;

				var activityIndicator = new ActivityIndicator
				{
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				// IsRunning and IsVisible both follow Loaded through the converter, so the spinner
				// stops and hides together.
				activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty,
					new Binding("Loaded", BindingMode.OneWay, invertBooleanConverter));
				activityIndicator.SetBinding(VisualElement.IsVisibleProperty,
					new Binding("Loaded", BindingMode.OneWay, invertBooleanConverter));
				grid.Children.Add(activityIndicator);

				// The width is the device width, and the height is bound to the item's
				// HeightRequest, so each image takes the height its item gives.
				var image = new Image
				{
					Aspect = Aspect.AspectFit,
					VerticalOptions = LayoutOptions.Center,
					WidthRequest = Sizes.DeviceWidth
				};
				image.SetBinding(VisualElement.HeightRequestProperty,
					new Binding("HeightRequest", BindingMode.OneWay));
				image.SetBinding(Image.SourceProperty,
					new Binding("Url"));

				// The trigger reads ReadMode from the nearest ancestor whose binding context is a
				// ReadMangaPageViewModel. In Scroll mode it gives each image a bottom margin of 4,
				// which separates consecutive images; in any other mode the margin keeps its
				// default.
				var readModeTrigger = new DataTrigger(typeof(Image))
				{
					Binding = new Binding("ReadMode",
						source: new RelativeBindingSource(
							RelativeBindingSourceMode.FindAncestorBindingContext,
							typeof(ReadMangaPageViewModel))),
					Value = ReadMode.Scroll
				};
				readModeTrigger.Setters.Add(new Setter
				{
					Property = View.MarginProperty,
					Value = new Thickness(0, 0, 0, 4)
				});
				image.Triggers.Add(readModeTrigger);
				grid.Children.Add(image);

				var reloadButton = new Button
				{
					HorizontalOptions = LayoutOptions.Center,
					Text = "Reload",
					VerticalOptions = LayoutOptions.Center
				};
				reloadButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorPrimary");
				// The command comes from the page's view model, not from the item. The item itself
				// (the "." binding) is the parameter, so the command knows which image to reload.
				reloadButton.SetBinding(Button.CommandProperty,
					new Binding("ReloadImageCommand",
						source: new RelativeBindingSource(
							RelativeBindingSourceMode.FindAncestorBindingContext,
							typeof(ReadMangaPageViewModel))));
				reloadButton.SetBinding(Button.CommandParameterProperty,
					new Binding("."));
				// The grid has no row or column definitions, so all three children share one cell
				// and are layered in the order they were added, with this button on top.
				reloadButton.SetBinding(VisualElement.IsVisibleProperty,
					new Binding("Failed"));
				reloadButton.SetDynamicResource(Button.TextColorProperty, "ColorOnPrimary");
				grid.Children.Add(reloadButton);

				return grid;
			}
		}
	}
}

// Part of the host, the stand-in for the phone: its screen as text and its touches, typed as
// commands, since nothing is drawn. The app sees the same taps, texts and picks as from a phone.
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.CommunityToolkit.Effects;
using FentaVex.Mobile.Views.Controls;
using Xamarin.Forms;

namespace FentaVex.Host;

public sealed class Touchscreen(Phone phone)
{
    public const string Help = "screen | menu | tap <text>[ > <text inside>] | hold <text> | type <text> | pick <text> | more | refresh | back | open <page name>";

    /// <summary>
    /// Runs one command line on the UI thread and gives what it printed.
    /// </summary>
    public Task<string> RunAsync(string line) => phone.Loop.RunAsync(() =>
    {
        var words = line.Trim().Split(' ', 2);
        var text = words.Length > 1 ? Regex.Unescape(words[1]) : "";
        var page = phone.App.MainPage is FlyoutPage { IsPresented: true } flyout ? flyout.Flyout : phone.ShownPage;
        switch (words[0])
        {
            case "screen":
                return Describe(page);
            case "menu":
                ((FlyoutPage)phone.App.MainPage).IsPresented = true;
                return Describe(((FlyoutPage)phone.App.MainPage).Flyout);
            case "tap":
            case "hold":
                return Touch(page, text, words[0] == "hold");
            case "type":
                var searchBar = Visible(page).OfType<SearchBar>().First();
                searchBar.Text = text;
                ((ISearchBarController)searchBar).OnSearchButtonPressed();
                return $"typed {text}";
            case "pick":
                var picker = Visible(page).OfType<Picker>().First(x => x.Items.Any(i => Has(i, text)));
                picker.SelectedIndex = picker.Items.IndexOf(picker.Items.First(i => Has(i, text)));
                return $"picked {picker.Items[picker.SelectedIndex]}";
            case "more":
                var list = Visible(page).OfType<ItemsView>().First(x => x.RemainingItemsThresholdReachedCommand != null);
                list.RemainingItemsThresholdReachedCommand.Execute(list.RemainingItemsThresholdReachedCommandParameter);
                return "scrolled to the end";
            case "refresh":
                Visible(page).OfType<RefreshView>().First().IsRefreshing = true;
                return "pulled to refresh";
            case "open":
                phone.App.Container.Resolve<INavigationService>().NavigateAsync(text);
                return $"opened {text}";
            case "back":
                phone.App.MainPage.SendBackButtonPressed();
                return "back";
            default:
                return Help;
        }
    });

    private static bool Has(string value, string text) => value?.Contains(text, StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// The visible elements of a page, the page's own first.
    /// </summary>
    private static IEnumerable<Element> Visible(Element element)
    {
        if (element is VisualElement { IsVisible: false })
        {
            yield break;
        }
        yield return element;
        IEnumerable<Element> children = element switch
        {
            FlyoutPage flyout => new Element[] { flyout.Flyout },
            Page page when NavigationPage.GetTitleView(page) is { } titleView => ((IElementController)page).LogicalChildren.Prepend(titleView),
            ItemsView list when !Items(list).Any() && list.EmptyView is View empty => new[] { ShowEmptyView(list, empty) },
            _ => ((IElementController)element).LogicalChildren
        };
        foreach (var child in children.ToList())
        {
            foreach (var descendant in Visible(child))
            {
                yield return descendant;
            }
        }
    }

    /// <summary>
    /// As a renderer does, the empty view takes the list's binding context when it is shown.
    /// </summary>
    private static View ShowEmptyView(ItemsView list, View empty)
    {
        empty.BindingContext = list.BindingContext;
        return empty;
    }

    private static string TextOf(Element element) => element switch
    {
        Label label => label.Text ?? label.FormattedText?.ToString(),
        Button button => button.Text ?? (button.ImageSource as FontImageSource)?.Glyph,
        ImageButton button => (button.Source as FontImageSource)?.Glyph,
        SearchBar searchBar => $"<search: {searchBar.Text}>",
        Picker picker => $"<{picker.Title ?? "pick"}: {picker.Items.ElementAtOrDefault(picker.SelectedIndex) ?? picker.SelectedItem}>",
        ActivityIndicator { IsRunning: true } => "(loading)",
        AdsView ads => $"<ad: {ads.Size}>",
        _ => null
    };

    private static IEnumerable<object> Items(ItemsView view) =>
        (view.ItemsSource ?? Array.Empty<object>()).Cast<object>().SelectMany(x => x is IEnumerable group and not string ? group.Cast<object>() : new[] { x });

    private static string ItemText(object item) =>
        item.GetType().GetProperty("Name")?.GetValue(item) as string
        ?? item.GetType().GetProperty("DisplayName")?.GetValue(item) as string
        ?? item.GetType().GetProperty("Url")?.GetValue(item) as string
        ?? item.ToString();

    private static string Describe(Page page)
    {
        var screen = new StringBuilder($"== {page.GetType().Name}: {page.Title}\n");
        foreach (var item in page.ToolbarItems)
        {
            screen.AppendLine($"{{{item.Text ?? item.IconImageSource?.ToString()}}}");
        }
        foreach (var element in Visible(page))
        {
            if (TextOf(element) is { Length: > 0 } text)
            {
                screen.AppendLine(element is Button or ImageButton ? $"[{text}]" : text);
            }
            if (element is ItemsView list)
            {
                foreach (var item in Items(list))
                {
                    screen.AppendLine($" - {ItemText(item)}");
                }
            }
        }
        return screen.ToString().TrimEnd();
    }

    /// <summary>
    /// Touches the first thing showing the text: a toolbar item, an element or what holds it, or an
    /// item of a list (built from the list's template); "a > b" touches b inside a.
    /// </summary>
    private static string Touch(Page page, string text, bool hold)
    {
        var parts = text.Split(" > ", 2);
        var toolbarItem = page.ToolbarItems.FirstOrDefault(x => Has(x.Text ?? x.IconImageSource?.ToString(), parts[0]));
        if (toolbarItem != null)
        {
            ((IMenuItemController)toolbarItem).Activate();
            return $"tapped {toolbarItem.Text ?? toolbarItem.IconImageSource?.ToString()}";
        }
        var root = FindElement(page, parts[0]) ?? FindItem(page, parts[0]);
        var target = parts.Length > 1 ? FindElement(root, parts[1]) ?? throw new InvalidOperationException($"No {parts[1]} in {parts[0]}") : root;
        if (target == null)
        {
            return $"nothing shows {text}";
        }
        for (var element = target; element != null; element = element.Parent)
        {
            if (element is VisualElement view && TryTouch(view, hold))
            {
                return $"{(hold ? "held" : "tapped")} {TextOf(target) ?? text}";
            }
        }
        return $"{text} does nothing";
    }

    /// <summary>
    /// The element showing exactly the text, else the first whose text holds it.
    /// </summary>
    private static Element FindElement(Element root, string text) =>
        Visible(root).FirstOrDefault(x => string.Equals(TextOf(x), text, StringComparison.OrdinalIgnoreCase))
        ?? Visible(root).FirstOrDefault(x => Has(TextOf(x), text));

    /// <summary>
    /// The view a list shows for its first item with the text.
    /// </summary>
    private static Element FindItem(Page page, string text)
    {
        foreach (var list in Visible(page).OfType<ItemsView>())
        {
            var item = Items(list).FirstOrDefault(x => Has(ItemText(x), text));
            if (item != null)
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                var view = (View)template.CreateContent();
                view.BindingContext = item;
                view.Parent = list;
                return view;
            }
        }
        return null;
    }

    private static bool TryTouch(VisualElement view, bool hold)
    {
        if (hold)
        {
            if (TouchEffect.GetLongPressCommand(view) == null)
            {
                return false;
            }
            TouchEffect.LongPress(view);
            return true;
        }
        if (TouchEffect.GetCommand(view) != null || view.Effects.OfType<TouchEffect>().Any())
        {
            TouchEffect.Tap(view);
            return true;
        }
        if (view is IButtonController button)
        {
            button.SendClicked();
            return true;
        }
        if (view is View withGestures && withGestures.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap)
        {
            tap.SendTapped(withGestures);
            return true;
        }
        return false;
    }
}

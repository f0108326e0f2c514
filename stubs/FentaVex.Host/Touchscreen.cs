// Part of the host, the stand-in for the phone: its screen as text and its touches, typed as
// commands, since nothing is drawn. The app sees the same taps, texts and picks as from a phone.
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;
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
    public const string Help = "screen | menu | tap <text>[ > <text inside>] | hold <text> | type <text> | pick [<picker> > ]<choice> | more | refresh | back | open <page name> | answer accept|cancel";

    private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> ItemViews = new();

    /// <summary>
    /// Runs one command line on the UI thread and gives what it printed.
    /// </summary>
    public Task<string> RunAsync(string line) => phone.Loop.RunAsync(() => Escape(Run(line)));

    /// <summary>
    /// Shows the page as a renderer does: builds the views of its lists' items and loads its images.
    /// </summary>
    public static void Render(Page page)
    {
        foreach (var image in page == null ? [] : Visible(page).OfType<Image>())
        {
            ImageRenderer.Show(image);
        }
    }

    private string Run(string line)
    {
        var words = line.Trim().Split(' ', 2);
        // Icons are typed as \U and eight hex digits, as the screen shows them.
        var text = words.Length > 1 ? Regex.Unescape(Regex.Replace(words[1], @"\\U([0-9A-Fa-f]{8})", m => char.ConvertFromUtf32(Convert.ToInt32(m.Groups[1].Value, 16)))) : "";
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
                // "name > choice" picks in the picker so named; a choice equal to the text wins.
                var parts = text.Split(" > ", 2);
                var choices = Visible(page).OfType<Picker>().Where(x => parts.Length == 1 || Has(PickerName(x), parts[0]))
                    .SelectMany(x => x.Items.Select((item, index) => (Picker: x, Item: item, Index: index))).ToList();
                var choice = choices.Find(x => string.Equals(x.Item, parts[^1], StringComparison.OrdinalIgnoreCase));
                choice = choice.Picker == null ? choices.First(x => Has(x.Item, parts[^1])) : choice;
                choice.Picker.SelectedIndex = choice.Index;
                return $"picked {choice.Item}";
            case "answer" when text is "accept" or "cancel":
                phone.AnswerAlert = _ => text == "accept";
                return $"alerts are answered with {text}";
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
    }

    /// <summary>
    /// Icons, which are private-use characters, as \U and eight hex digits.
    /// </summary>
    public static string Escape(string text) =>
        string.Concat(text.EnumerateRunes().Select(r => IsIcon(r) ? $"\\U{r.Value:X8}" : r.ToString()));

    private static bool IsIcon(Rune rune) => Rune.GetUnicodeCategory(rune) == UnicodeCategory.PrivateUse;

    private static bool Has(string value, string text) => value?.Contains(text, StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// The visible elements of a page, the page's own first; with items, also the views of lists' items.
    /// </summary>
    private static IEnumerable<Element> Visible(Element element, bool items = true)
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
            ItemsView list => items ? ItemViewsOf(list).Values : [],
            _ => ((IElementController)element).LogicalChildren
        };
        foreach (var child in children.ToList())
        {
            foreach (var descendant in Visible(child, items))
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

    /// <summary>
    /// As a renderer does, a list shows a view built from its template for each item, kept while
    /// the item is in the list.
    /// </summary>
    private static Dictionary<object, View> ItemViewsOf(ItemsView list)
    {
        var shown = ItemViews.GetOrCreateValue(list);
        var views = list.ItemTemplate == null ? new Dictionary<object, View>() : Items(list).Distinct(ReferenceEqualityComparer.Instance)
            .ToDictionary(x => x, x => shown.GetValueOrDefault(x) ?? CreateItemView(list, x), ReferenceEqualityComparer.Instance);
        ItemViews.AddOrUpdate(list, views);
        return views;
    }

    private static View CreateItemView(ItemsView list, object item)
    {
        var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
        var view = (View)template.CreateContent();
        view.BindingContext = item;
        view.Parent = list;
        return view;
    }

    private static string TextOf(Element element) => element switch
    {
        ToolbarItem item => item.Text ?? item.IconImageSource?.ToString(),
        Label label => label.Text ?? label.FormattedText?.ToString(),
        Button button => button.Text ?? (button.ImageSource as FontImageSource)?.Glyph ?? (button.BackgroundColor == Color.Default ? null : button.BackgroundColor.ToHex()),
        ImageButton button => (button.Source as FontImageSource)?.Glyph,
        SearchBar searchBar => $"<search: {searchBar.Text}>",
        Picker picker => $"<{PickerName(picker) ?? "pick"}: {picker.Items.ElementAtOrDefault(picker.SelectedIndex) ?? picker.SelectedItem}>",
        ActivityIndicator { IsRunning: true } => "(loading)",
        AdsView ads => $"<ad: {ads.Size}>",
        _ => null
    };

    /// <summary>
    /// The picker's title, else the label just before it.
    /// </summary>
    private static string PickerName(Picker picker) =>
        picker.Title ?? (picker.Parent as Layout<View>)?.Children.TakeWhile(x => x != picker).OfType<Label>().LastOrDefault()?.Text;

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
            screen.AppendLine($"{{{TextOf(item)}}}");
        }
        foreach (var element in Visible(page, false))
        {
            if (TextOf(element) is { Length: > 0 } text)
            {
                screen.AppendLine(element is Button or ImageButton ? $"[{text}]" : text);
            }
            if (element is ItemsView list)
            {
                foreach (var (item, view) in ItemViewsOf(list))
                {
                    screen.AppendLine($" - {ItemText(item)}{string.Concat(Marks(view).Select(x => " " + x))}");
                }
            }
        }
        return screen.ToString().TrimEnd();
    }

    /// <summary>
    /// The buttons and tappable icons an item's view shows, and "(loading)" while a spinner shows that no image covers.
    /// </summary>
    private static IEnumerable<string> Marks(View view)
    {
        var covered = Visible(view).OfType<Image>().Any(ImageRenderer.IsDrawn);
        foreach (var element in Visible(view))
        {
            if ((element is Button or ImageButton || element is Label label && TouchEffect.GetCommand(label) != null && label.Text?.EnumerateRunes().All(IsIcon) == true)
                && TextOf(element) is { } text)
            {
                yield return $"[{text}]";
            }
            else if (element is ActivityIndicator { IsRunning: true } && !covered)
            {
                yield return "(loading)";
            }
        }
    }

    /// <summary>
    /// Touches the first thing showing the text: a toolbar item, an element or what holds it, or an
    /// item of a list (built from the list's template); "a > b" touches b inside a, where a is first
    /// the list item.
    /// </summary>
    private static string Touch(Page page, string text, bool hold)
    {
        var parts = text.Split(" > ", 2);
        var toolbarItem = page.ToolbarItems.FirstOrDefault(x => Has(TextOf(x), parts[0]));
        if (toolbarItem != null)
        {
            ((IMenuItemController)toolbarItem).Activate();
            return $"tapped {TextOf(toolbarItem)}";
        }
        var root = parts.Length > 1 ? FindItem(page, parts[0]) ?? FindElement(page, parts[0]) : FindElement(page, parts[0]) ?? FindItem(page, parts[0]);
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
    /// The element showing exactly the text, else the first whose text holds it; input controls
    /// are typed into or picked from, not tapped.
    /// </summary>
    private static Element FindElement(Element root, string text)
    {
        var tappable = Visible(root).Where(x => x is not (InputView or Picker)).ToList();
        return tappable.Find(x => string.Equals(TextOf(x), text, StringComparison.OrdinalIgnoreCase)) ?? tappable.Find(x => Has(TextOf(x), text));
    }

    /// <summary>
    /// The view a list shows for its first item with the text.
    /// </summary>
    private static Element FindItem(Page page, string text) =>
        Visible(page).OfType<ItemsView>().SelectMany(list => ItemViewsOf(list)).FirstOrDefault(x => Has(ItemText(x.Key), text)).Value;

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

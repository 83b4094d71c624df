/*
 * Builds list screens by route and provides the shared UI helpers those screens use.
 * ListScreenFactory picks a screen type from the route. ListBrushes keeps one palette per theme
 * and creates each brush the first time it is asked for. The Ui helpers build text, icons, badges,
 * cards, section headers and buttons from those brushes. They also send a URL either into the
 * app's own navigator or to the external launcher. Both dialogs go through ShowAsync, which turns
 * a failed show into null, and each returns false if the window has no XamlRoot.
 */
using Ralviria.App.Contracts;
using Ralviria.App.Theme;
using Ralviria.Core.Routing;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using WinRT;

namespace Ralviria.App.Lists;

public sealed class ListScreenFactory : IListScreenFactory
{
    private readonly IAppServices _services;

    public ListScreenFactory(IAppServices services) => _services = services;

    /// <summary>
    /// Search is matched as a type pattern, so its screen gets the typed route and the URL. Any
    /// route not matched, the Dashboard and Tags values included only if they fail to match, falls
    /// through to NotesListScreen, which receives the route itself.
    /// </summary>
    public INativeListScreen Create(ListRoute route, Uri url, IAppWindow window) => route switch
    {
        ListRoute.Dashboard => new DashboardScreen(_services, window),
        ListRoute.Tags => new TagsScreen(_services, window),
        ListRoute.Search search => new SearchScreen(_services, window, search, url),
        _ => new NotesListScreen(_services, window, route, url),
    };
}

/// <summary>
/// The small palette shared by the list pages: fixed white and transparent
/// brushes plus a rendering of the current theme.
/// </summary>
public sealed class ListBrushes
{
    /// <summary>
    /// Static and keyed by theme, so every caller asking for the same theme shares one instance and
    /// its brushes for the life of the process.
    /// </summary>
    private static readonly Dictionary<ElementTheme, ListBrushes> Cache = [];
    /// <summary>
    /// Filled lazily by the indexer, one brush per palette colour requested.
    /// </summary>
    private readonly Dictionary<PaletteColor, SolidColorBrush> _brushes = [];

    private ListBrushes(ElementTheme theme) => Theme = theme;

    public static SolidColorBrush White { get; } = new(Colors.White);
    public static SolidColorBrush Transparent { get; } = new(Colors.Transparent);
    public ElementTheme Theme { get; }

    public static ListBrushes For(ElementTheme theme)
    {
        // Default is folded into Light, so both share one cache entry and Palette.Brush is never
        // called with Default.
        if (theme == ElementTheme.Default) theme = ElementTheme.Light;
        if (!Cache.TryGetValue(theme, out var brushes)) Cache[theme] = brushes = new ListBrushes(theme);
        return brushes;
    }

    /// <summary>
    /// The first lookup of a colour creates its brush through Palette.Brush for this Theme and
    /// stores it. Later lookups return that same brush object.
    /// </summary>
    public SolidColorBrush this[PaletteColor color] =>
        _brushes.TryGetValue(color, out var brush)
            ? brush
            : _brushes[color] = Palette.Brush(color, Theme);
}

public static class Ui
{
    public static readonly FontFamily IconFont = new("Segoe Fluent Icons, Segoe MDL2 Assets");
    public static readonly Thickness NoThickness = new(0);
    public static readonly CornerRadius NoCornerRadius = new(0);

    /// <summary>
    /// maxLines of 0 wraps freely with no trimming. A value of 1 keeps the text on a single line
    /// with an ellipsis. A value of 3 wraps up to three lines, then adds an ellipsis. A null text
    /// shows as empty.
    /// </summary>
    public static TextBlock Text(string? text, TextStyle style, Brush foreground, int maxLines = 0)
    {
        var block = new TextBlock
        {
            Text = text ?? "",
            Foreground = foreground,
            TextWrapping = maxLines == 1 ? TextWrapping.NoWrap : TextWrapping.Wrap,
            TextTrimming = maxLines > 0 ? TextTrimming.CharacterEllipsis : TextTrimming.None,
            MaxLines = maxLines,
            IsTextSelectionEnabled = false,
        };
        Fonts.Apply(block, style);
        return block;
    }

    public static FontIcon Glyph(string glyph, double size, Brush foreground) =>
        new() { Glyph = glyph, FontFamily = IconFont, FontSize = size, Foreground = foreground };

    /// <summary>
    /// Single-line label on a rounded fill; without a style it uses a 12pt medium weight.
    /// </summary>
    public static Border Badge(string text, Brush foreground, Brush fill, TextStyle? style = null) => new()
    {
        Background = fill,
        CornerRadius = new CornerRadius(4),
        Padding = new Thickness(6, 1, 6, 2),
        VerticalAlignment = VerticalAlignment.Center,
        Child = Text(text, style ?? new TextStyle(12, FontWeights.Medium, false), foreground, 1),
    };

    public static Border Card(ListBrushes brushes, UIElement? child = null, double radius = 12) => new()
    {
        Background = brushes[PaletteColor.Card],
        BorderBrush = brushes[PaletteColor.CardBorder],
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(radius),
        Child = child,
    };

    /// <summary>
    /// The visible header is upper-cased, with the count in a fainter run. For example "Recent"
    /// with 5 shows as "RECENT  5", while its accessible name stays "Recent, 5".
    /// </summary>
    public static FrameworkElement SectionLabel(ListBrushes brushes, string text, int? count = null, Action? viewAll = null)
    {
        var label = Text(text.ToUpperInvariant(), TextStyle.SectionLabel, brushes[PaletteColor.Muted], 1);
        label.CharacterSpacing = 120;
        if (count is { } n)
        {
            // Clearing first drops the text already set through Text, so it isn't shown twice once
            // the runs are added.
            label.Inlines.Clear();
            label.Inlines.Add(new Run { Text = text.ToUpperInvariant() });
            label.Inlines.Add(new Run { Text = "  " + n, Foreground = brushes[PaletteColor.FaintText] });
        }

        AutomationProperties.SetHeadingLevel(label, AutomationHeadingLevel.Level2);
        AutomationProperties.SetName(label, count is { } c ? $"{text}, {c}" : text);

        // The star column takes the label and the Auto column keeps the optional link at the right
        // edge.
        var grid = new Grid { Margin = new Thickness(0, 18, 0, 8) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        label.VerticalAlignment = VerticalAlignment.Bottom;
        grid.Children.Add(label);

        if (viewAll != null)
        {
            var link = LinkButton("View all", brushes, viewAll);
            // Putting the section in the name lets screen readers tell several "View all" links
            // apart.
            AutomationProperties.SetName(link, "View all " + text);
            Grid.SetColumn(link, 1);
            grid.Children.Add(link);
        }

        return grid;
    }

    public static HyperlinkButton LinkButton(string text, ListBrushes brushes, Action run)
    {
        var button = new HyperlinkButton
        {
            Content = Text(text, new TextStyle(13, FontWeights.Medium, false), brushes[PaletteColor.Accent], 1),
            Padding = new Thickness(4, 2, 4, 2),
            VerticalAlignment = VerticalAlignment.Center,
        };
        button.Click += (_, _) => run();
        return button;
    }

    /// <summary>
    /// name serves as both the accessible name and the tooltip. The label, when present, is the
    /// panel's second child, which SelectionBar.Collapse relies on.
    /// </summary>
    public static Button IconButton(string glyph, string text, string name, Action run, Brush? foreground = null)
    {
        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        var icon = new FontIcon { Glyph = glyph, FontFamily = IconFont, FontSize = 14 };
        if (foreground != null) icon.Foreground = foreground;
        content.Children.Add(icon);
        if (text != null)
        {
            var label = new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center };
            if (foreground != null) label.Foreground = foreground;
            content.Children.Add(label);
        }
        var button = new Button { Content = content, Padding = new Thickness(10, 5, 10, 6) };
        AutomationProperties.SetName(button, name);
        ToolTipService.SetToolTip(button, name);
        button.Click += (_, _) => run();
        return button;
    }

    public static bool IsWithin(DependencyObject? element, DependencyObject ancestor)
    {
        // The walk starts at element itself, so an element counts as within itself. A null element
        // returns false.
        for (var current = element; current != null; current = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(current))
        {
            if (current == ancestor) return true;
        }
        return false;
    }

    /// <summary>
    /// Walks down the visual tree from element, depth first, and returns the first T below it;
    /// null when there is none or the tree is not built yet.
    /// </summary>
    public static T? FindDescendant<T>(DependencyObject element) where T : DependencyObject
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
        {
            var child = VisualTreeHelper.GetChild(element, i);
            // Each child is tested before its own subtree is searched, giving a pre-order
            // depth-first match.
            if ((child as T ?? FindDescendant<T>(child)) is { } found) return found;
        }
        return null;
    }

    public static void Open(IAppWindow window, Uri url)
    {
        // URLs from the app's own server are routed in-app as a navigation. Any other URL goes to
        // the launcher without being awaited.
        if (window.Services.Server.IsOwn(url)) window.Navigator.Route(url, VisitSource.        Navigation);
        else _ = window.Services.Launcher.OpenAsync(url);
    }

    public static async Task<bool> AlertAsync(IAppWindow window, string message, string? title = null)
    {
        // A dialog can't be shown without a XamlRoot, so this returns false instead.
        if (window.XamlRoot == null) return false;
        var dialog = new ContentDialog
        {
            XamlRoot = window.XamlRoot,
            RequestedTheme = window.Services.Theme.Current,
            Title = title,
            Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap },
            CloseButtonText = "OK",
            DefaultButton = ContentDialogButton.Close,
        };
        // True whenever the dialog was shown and closed, false when showing it failed.
        return await ShowAsync(dialog) != null;
    }

    public static async Task<bool> ConfirmAsync(IAppWindow window, string message, string confirm)
    {
        if (window.XamlRoot == null) return false;
        var dialog = new ContentDialog
        {
            XamlRoot = window.XamlRoot,
            RequestedTheme = window.Services.Theme.Current,
            Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap },
            PrimaryButtonText = confirm,
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
        };
        // Only the primary button counts as confirmation. Cancel, Escape or a failed show all
        // return false.
        return await ShowAsync(dialog) == ContentDialogResult.Primary;
    }

    /// <summary>
    /// ContentDialog opened twice at once (a double-tapped confirm) throws a
    /// COMException on the second show.
    /// </summary>
    public static async Task<ContentDialogResult?> ShowAsync(ContentDialog dialog)
    {
        // Only the two listed exception types become null; any other exception still propagates to
        // the caller.
        try { return await dialog.ShowAsync().AsTask(); }
        catch (Exception e) when (e is System.InvalidOperationException or System.Runtime.InteropServices.COMException) { return null; }
    }
}

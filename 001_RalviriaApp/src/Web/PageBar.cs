using Ralviria.App.Theme;
using Ralviria.Core.Bridge;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Thickness = Microsoft.UI.Xaml.Thickness;
using Visibility = Microsoft.UI.Xaml.Visibility;

namespace Ralviria.App.Web;

/// <summary>
/// The one bar both modes share. Its left is the page's own navigation item when there
/// is one and a Back button otherwise; its right carries whatever the page declared.
/// </summary>
/// <remarks>
/// Kept on the trees rather than in XAML because the set of things it can hold is
/// chosen by bridge messages that arrive after load, and because a button added for one
/// page and removed two clicks later has no declaration to live in.
/// </remarks>
public sealed class PageBar
{
    /// <summary>
    /// Columns run leading, back, title, actions, save, trailing; only the title column stretches,
    /// so a long title is trimmed with an ellipsis rather than pushing the buttons off the bar.
    /// </summary>
    private readonly Grid _grid = new()
    {
        ColumnSpacing = 4,
        Padding = new Thickness(8, 4, 8, 4),
        MinHeight = 44,
    };

    private readonly Button _back;
    private readonly TextBlock _title;
    private readonly StackPanel _leading;
    private readonly StackPanel _actions;
    private readonly StackPanel _trailing;
    private readonly Button _save;

    private ElementTheme _theme;

    public PageBar(ElementTheme theme)
    {
        _theme = theme;

        _back = IconButton("\uE72B", "Back");
        _title = new()
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(8, 0, 8, 0),
            FontSize = 15,
        };
        _leading = new() { Orientation = Orientation.Horizontal, Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
        _actions = new() { Orientation = Orientation.Horizontal, Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
        _trailing = new() { Orientation = Orientation.Horizontal, Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
        _save = new() { VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed };

        // Six columns, one per child placed below; the indexes passed to Place must stay in step
        // with this list.
        foreach (GridLength width in new[] { GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star),
            GridLength.Auto, GridLength.Auto, GridLength.Auto })
        {
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
        }

        Place(_leading, 0);
        Place(_back, 1);
        Place(_title, 2);
        Place(_actions, 3);
        Place(_save, 4);
        Place(_trailing, 5);

        // Back is hidden on the main page by default: there is nowhere to go.
        _back.Visibility = Visibility.Collapsed;
        _back.Click += (_, _) => BackRequested?.Invoke(this, EventArgs.Empty);
        _save.Click += (_, _) => SaveRequested?.Invoke(this, EventArgs.Empty);
        // Falls back to the plain button style when the app's resources carry no accent style, so
        // a missing resource leaves Save unstyled rather than failing.
        if (Application.Current.Resources.TryGetValue("AccentButtonStyle", out object? accent) && accent is Style style)
        {
            _save.Style = style;
        }

        Restyle(theme);
    }

    public FrameworkElement View => _grid;

    public event EventHandler? BackRequested;

    public event EventHandler? SaveRequested;

    public event EventHandler<int>? ItemChosen;

    /// <summary>Collapses the bar while nothing is on it, instead of leaving an empty strip.</summary>
    public bool HidesWhenEmpty { get; set; }

    public bool ShowsBack
    {
        // Back counts as shown only while Visible, which is also what UpdateVisibility checks when
        // deciding whether the bar is empty.
        get => _back.Visibility == Visibility.Visible;
        set
        {
            _back.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            UpdateVisibility();
        }
    }

    public string Title
    {
        get => _title.Text;
        set
        {
            // A null title is stored as an empty string, so the getter never returns null.
            _title.Text = value ?? "";
            AutomationProperties.SetName(_title, value ?? "");
        }
    }

    /// <summary>Shows the primary button, or hides it when there is nothing to save.</summary>
    public void SetSave(string? title)
    {
        // A null title both hides Save and clears its accessible name; setting any title also
        // re-enables it, so a page that disabled Save must disable it again after a new title.
        _save.Content = title;
        _save.Visibility = title is null ? Visibility.Collapsed : Visibility.Visible;
        _save.IsEnabled = true;
        AutomationProperties.SetName(_save, title ?? "");
        UpdateVisibility();
    }

    public bool SaveEnabled { set => _save.IsEnabled = value; }

    public bool HasSave => _save.Visibility == Visibility.Visible;

    /// <summary>
    /// Puts the page's items on the bar. One item becomes a button of its own; more than
    /// one become a menu.
    /// </summary>
    public void SetItems(IReadOnlyList<NavButtonItem> items)
    {
        // Every call replaces the whole set; an empty list leaves no actions at all.
        _actions.Children.Clear();

        if (items.Count == 1)
        {
            NavButtonItem item = items[0];
            Button button = IconButton(NavButtonIcons.Glyph(item), item.Title);
            // Single-item case captures the item itself; the event carries its Index, not its
            // position in the list.
            button.Click += (_, _) => ItemChosen?.Invoke(this, item.Index);
            _actions.Children.Add(button);
        }
        else if (items.Count > 1)
        {
            MenuFlyout menu = new() { Placement = FlyoutPlacementMode.BottomEdgeAlignedRight };
            foreach (NavButtonItem item in items)
            {
                MenuFlyoutItem entry = new()
                {
                    Text = item.Title,
                    Icon = new FontIcon { Glyph = NavButtonIcons.Glyph(item) },
                };
                if (item.Destructive)
                {
                    // The alert brush is taken from the theme at the time the menu is built, so a
                    // theme change shows only after the items are set again.
                    entry.Foreground = Palette.Brush(PaletteColor.Alert, _theme);
                }
                // Copied to a local so each menu entry's handler raises its own index.
                int index = item.Index;
                entry.Click += (_, _) => ItemChosen?.Invoke(this, index);
                menu.Items.Add(entry);
            }

            Button more = IconButton("\uE712", "More");
            more.Flyout = menu;
            _actions.Children.Add(more);
        }

        UpdateVisibility();
    }

    /// <summary>Forgets everything the page asked for, as leaving a page does.</summary>
    public void ClearPageItems()
    {
        // Both calls end in UpdateVisibility, so with HidesWhenEmpty the bar can collapse here.
        SetItems(Array.Empty<NavButtonItem>());
        SetSave(null);
    }

    /// <summary>
    /// Puts a control of the app's own on the bar, beside its Back.
    /// </summary>
    public void AddLeading(UIElement element)
    {
        // Unlike AddTrailing this does not update visibility, and leading children are not counted
        // when deciding whether the bar is empty.
        _leading.Children.Add(element);
    }

    public void AddTrailing(UIElement element)
    {
        _trailing.Children.Add(element);
        UpdateVisibility();
    }

    /// <summary>
    /// Called once from the constructor and again on every theme change; it also records the theme
    /// later used for destructive menu entries.
    /// </summary>
    public void Restyle(ElementTheme theme)
    {
        _theme = theme;
        _grid.Background = Palette.Brush(PaletteColor.Background, theme);
        _grid.BorderBrush = Palette.Brush(PaletteColor.CardBorder, theme);
        _grid.BorderThickness = new Thickness(0, 0, 0, 1);
        _title.Foreground = Palette.Brush(PaletteColor.Heading, theme);
        _grid.RequestedTheme = theme;
    }

    /// <summary>
    /// Setting HidesWhenEmpty alone changes nothing; the bar's visibility is only recalculated by
    /// the members that call this.
    /// </summary>
    private void UpdateVisibility()
    {
        if (!HidesWhenEmpty)
        {
            _grid.Visibility = Visibility.Visible;
            return;
        }
        bool empty = _back.Visibility != Visibility.Visible
            && _actions.Children.Count == 0
            && !HasSave
            && _trailing.Children.Count == 0;
        _grid.Visibility = empty ? Visibility.Collapsed : Visibility.Visible;
    }

    private void Place(FrameworkElement element, int column)
    {
        Grid.SetColumn(element, column);
        _grid.Children.Add(element);
    }

    public static Button IconButton(string glyph, string name)
    {
        Button button = new()
        {
            Content = new FontIcon { Glyph = glyph, FontSize = 16 },
            Padding = new Thickness(8),
            Background = new SolidColorBrush(Colors.Transparent),
            BorderThickness = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        AutomationProperties.SetName(button, name);
        ToolTipService.SetToolTip(button, name);
        return button;
    }
}

/// <summary>
/// Maps the web's icon names onto the glyphs the WinUI shell draws. A name the shell
/// does not know falls back to a neutral glyph, so an unknown icon is a smaller
/// problem than a crash.
/// </summary>
public static class NavButtonIcons
{
    /// <summary>
    /// Falls back on the title, so an item without an icon name still gets an
    /// archive-shaped box where it says Archive.
    /// </summary>
    public static string Glyph(NavButtonItem item)
    {
        // Lookup order is icon name, then exact title, then the generic glyph; title matches are
        // case-sensitive, so "new note" misses the "New Note" entry.
        return (item.Icon is not null && Glyphs.TryGetValue(item.Icon, out string? byIcon) ? byIcon : null)
            ?? (ByTitle.TryGetValue(item.Title, out string? byTitle) ? byTitle : null)
            ?? "\uE712";
    }

    private static readonly Dictionary<string, string> Glyphs = new()
    {
        { "new-note", "\uE710" },
        { "new-folder", "\uE8F4" },
        { "new-team", "\uE710" },
        { "edit", "\uE70F" },
        { "archive", "\uE7B8" },
        { "restore", "\uE7A7" },
        { "trash", "\uE74D" },
        { "delete", "\uE74D" },
        { "members", "\uE716" },
        { "notes", "\uE8A5" },
        { "import", "\uE8B5" },
        { "export", "\uE896" },
        { "email", "\uE715" },
        { "favorite", "\uE734" },
        { "unfavorite", "\uE8D9" },
        { "share", "\uE72D" },
        { "verify", "\uE930" },
        { "details", "\uE946" },
        { "link", "\uE71B" },
    };

    private static readonly Dictionary<string, string> ByTitle = new()
    {
        { "Edit", "\uE70F" },
        { "Archive", "\uE7B8" },
        { "Restore", "\uE7A7" },
        { "Export", "\uE896" },
        { "Delete", "\uE74D" },
        { "New Note", "\uE710" },
        { "New Team", "\uE710" },
        { "Members", "\uE716" },
    };
}

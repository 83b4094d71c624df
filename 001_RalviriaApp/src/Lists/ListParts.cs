/*
 * Builds the WinUI elements a list view is assembled from, each as a static factory that creates
 * new controls from the model record it is given, the shared ListBrushes palette and, where clicks
 * navigate, the IAppWindow. Clicks go to the window's Navigator for folder and breadcrumb links,
 * to Ui.Open for banners, chips, empty-card actions and instructions, or back to the caller
 * through an Action for sorts, pills and empty-state buttons. PlainButton and MenuItem are shared
 * helpers that most other factories wrap their content in. ShowInstructionsAsync is the one
 * asynchronous path: it shows a dialog and opens at most one link after the dialog closes. No
 * static state is kept, so each call returns a fresh element tree.
 */
using System.Globalization;
using Ralviria.App.Contracts;
using Ralviria.App.Theme;
using Ralviria.Core.Json;
using Ralviria.Core.Lists;
using Ralviria.Core.Routing;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace Ralviria.App.Lists;

/// <summary>
/// The pieces a list view is made of: folder cards, the empty and loading states, the page title, the breadcrumb,
/// the setup chips, the AI-instructions row, the sort control, the filter pills, the alert banner and the context menu.
/// </summary>
public static class ListParts
{
    /// <summary>The folder rows, grouped in one card.</summary>
    public static FrameworkElement FolderCard(
        IAppWindow window,
        ListBrushes brushes,
        IReadOnlyList<NativeFolderRow> folders)
    {
        // Rows are stacked in order; every row after the first gets a divider line, so with three
        // folders the flags come out false, true, true.
        StackPanel rows = new();
        for (int index = 0; index < folders.Count; index++)
        {
            rows.Children.Add(FolderRow(window, brushes, folders[index], divided: index > 0));
        }

        // Margin and MaxWidth are set after the card is built, so these values replace whatever
        // Ui.Card set for them.
        Border card = Ui.Card(brushes, rows);
        card.Margin = new Thickness(0, 4, 0, 4);
        card.MaxWidth = Metrics.ReadableListWidth;
        return card;
    }

    private static FrameworkElement FolderRow(
        IAppWindow window,
        ListBrushes brushes,
        NativeFolderRow folder,
        bool divided)
    {
        // A non-empty emoji is shown as text. Without one, a palette-coloured glyph is used, and
        // which glyph depends on whether the folder has an owner.
        FrameworkElement glyph = folder.Emoji is { Length: > 0 } emoji
            ? new TextBlock
            {
                Text = emoji,
                FontSize = 15,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
            }
            : Ui.Glyph(
                folder.Owner is null ? "\uE8B7" : "\uE716",
                15,
                brushes[PaletteColor.Accent]);

        // The fixed 26-wide cell keeps the title text starting at the same place whether the row
        // shows an emoji or a glyph.
        Grid icon = new() { Width = 26, VerticalAlignment = VerticalAlignment.Center };
        icon.Children.Add(glyph);

        StackPanel text = new() { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(Ui.Text(folder.Name, TextStyle.RowTitle, brushes[PaletteColor.Ink], maxLines: 2));
        if (folder.Description is { } description)
        {
            // The description is shown only when it is non-null; the owner line below follows the
            // same rule. Both are capped at two lines and one line so that the row height stays
            // bounded.
            text.Children.Add(Ui.Text(description, new TextStyle(13, FontWeights.Normal, false), brushes[PaletteColor.Muted], maxLines: 2));
        }

        if (folder.Owner is { } owner)
        {
            text.Children.Add(Ui.Text($"Shared by {owner}", new TextStyle(13, FontWeights.Normal, false), brushes[PaletteColor.Muted], maxLines: 1));
        }

        (int shown, string label) = folder.ShownCount;
        // Only the number is shown on screen, formatted for the current culture. The label from
        // the ShownCount pair is used only in the automation name further down.
        TextBlock counts = Ui.Text(
            shown.ToString(CultureInfo.CurrentCulture),
            new TextStyle(14, FontWeights.Normal, false),
            brushes[PaletteColor.Muted],
            maxLines: 1);
        counts.VerticalAlignment = VerticalAlignment.Center;
        FontIcon chevron = Ui.Glyph("\uE76C", 11, brushes[PaletteColor.Muted]);

        Grid row = new()
        {
            ColumnSpacing = 12,
            Padding = new Thickness(14, 12, 14, 12),
            MinHeight = 52,
        };
        // There are four columns: the icon (auto), the text (star, so it takes the remaining width
        // and wraps), the count (auto) and the chevron (auto).
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.Children.Add(icon);
        Grid.SetColumn(text, 1);
        row.Children.Add(text);
        Grid.SetColumn(counts, 2);
        row.Children.Add(counts);
        Grid.SetColumn(chevron, 3);
        row.Children.Add(chevron);

        Grid content = new();
        // The divider shares the grid cell with the row and sits at its top edge. Its left margin
        // of 52 is the row's padding (14) plus the icon cell (26) plus the column spacing (12), so
        // the line starts under the text column rather than under the icon.
        if (divided)
        {
            content.Children.Add(new Border
            {
                Height = 1,
                Background = brushes[PaletteColor.CardBorder],
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(52, 0, 0, 0),
            });
        }

        content.Children.Add(row);

        // Clicking routes to the folder URL through the navigator, tagged with
        // VisitSource.ListSide. The context menu's Open entry is given the same action, so both
        // paths behave the same way.
        FrameworkElement button = PlainButton(content, () => window.Navigator.Route(folder.Url, VisitSource.ListSide), brushes);
        // The spoken name joins the name, description, owner line and counted text with commas.
        // Null parts are filtered out, so a folder with no description and no owner reads as just
        // the name and the count.
        AutomationProperties.SetName(
            button,
            string.Join(", ", new[] { folder.Name, folder.Description, folder.Owner is null ? null : $"Shared by {folder.Owner}", ListText.Counted(shown, label) }
                .Where(part => part is not null)));
        button.ContextFlyout = LinkMenu(window, folder.Url, folder.Name, () => window.Navigator.Route(folder.Url, VisitSource.ListSide));
        return button;
    }

    /// <summary>The shared right-click menu for a link.</summary>
    public static MenuFlyout LinkMenu(IAppWindow window, Uri url, string title, Action open)
    {
        // Copy link writes the absolute URI and then confirms with a toast. Share passes the
        // window to the share service together with the URL and title.
        return new MenuFlyout
        {
            Items =
            {
                MenuItem("Open", "\uE8A7", open),
                MenuItem("Copy link", "\uE71B", () =>
                {
                    window.Services.Clipboard.SetText(url.AbsoluteUri);
                    window.Toasts.Show("Link copied.");
                }),
                MenuItem("Share…", "\uE72D", () => window.Services.Share.ShareLink(url, title, window)),
            },
        };
    }

    /// <summary>
    /// The brushes parameter defaults to null, so callers that only need a plain item can leave it
    /// out. The destructive colouring needs both the flag and a palette.
    /// </summary>
    public static MenuFlyoutItem MenuItem(
        string text,
        string? glyph,
        Action run,
        bool destructive = false,
        ListBrushes brushes = null!)
    {
        MenuFlyoutItem item = new() { Text = text };
        if (glyph is not null)
        {
            item.Icon = new FontIcon { Glyph = glyph, FontFamily = Ui.IconFont };
        }

        if (destructive && brushes is not null)
        {
            item.Foreground = brushes[PaletteColor.Alert];
        }

        // The Click handler ignores the sender and the arguments and just runs the given action.
        item.Click += (_, _) => run();
        return item;
    }

    /// <summary>A transparent, full-width button without a border whose hover and pressed tints come from the
    /// palette.</summary>
    public static Button PlainButton(UIElement content, Action run, ListBrushes brushes)
    {
        // Zero padding, zero border and Stretch alignment let the content fill the whole button,
        // so the wrapped content decides both the layout and the hit area.
        Button button = new()
        {
            Content = content,
            Padding = new Thickness(0),
            BorderThickness = new Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            Background = ListBrushes.Transparent,
            CornerRadius = new CornerRadius(0),
        };

        // These resource keys replace the default template's hover and pressed brushes on this
        // button only. The tint comes from the palette's Subtle colour, and the border stays
        // invisible in both states.
        button.Resources["ButtonBackgroundPointerOver"] = brushes[PaletteColor.Subtle];
        button.Resources["ButtonBackgroundPressed"] = brushes[PaletteColor.Subtle];
        button.Resources["ButtonBorderBrushPointerOver"] = ListBrushes.Transparent;
        button.Resources["ButtonBorderBrushPressed"] = ListBrushes.Transparent;
        button.Click += (_, _) => run();
        return button;
    }

    /// <summary>The alert banner at the top of a list that has one.</summary>
    public static FrameworkElement Banner(IAppWindow window, ListBrushes brushes, NativeBanner banner)
    {
        // IsAlert decides three things: the text and glyph colour, the fill, and the border. A
        // non-alert banner uses the neutral Ink, Subtle and CardBorder colours instead.
        SolidColorBrush ink = banner.IsAlert ? brushes[PaletteColor.Alert] : brushes[PaletteColor.Ink];
        Grid row = new() { ColumnSpacing = 10, Padding = new Thickness(14, 10, 12, 10) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // maxLines of 0 is passed so the banner text is not cut to a fixed number of lines.
        row.Children.Add(Ui.Text(banner.Text, new TextStyle(13, FontWeights.Normal, false), ink, maxLines: 0));
        // The chevron is added only when the banner has a URL, so it appears exactly when the
        // banner can be clicked.
        if (banner.ClickUrl is not null)
        {
            FontIcon open = Ui.Glyph("\uE76C", 11, ink);
            open.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(open, 1);
            row.Children.Add(open);
        }

        Border card = new()
        {
            Background = banner.IsAlert ? brushes[PaletteColor.AlertFill] : brushes[PaletteColor.Subtle],
            BorderBrush = banner.IsAlert ? brushes[PaletteColor.AlertBorder] : brushes[PaletteColor.CardBorder],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Child = row,
        };
        // Without a URL the bordered card is returned as it is, with no button, and carries the
        // automation name itself.
        if (banner.ClickUrl is not { } url)
        {
            AutomationProperties.SetName(card, banner.Text);
            return card;
        }

        // The button's corner radius is set to the card's 10 so that the palette hover tint
        // follows the rounded shape instead of PlainButton's square corners.
        Button button = PlainButton(card, () => Ui.Open(window, url), brushes);
        button.CornerRadius = new CornerRadius(10);
        AutomationProperties.SetName(button, banner.Text);
        return button;
    }

    /// <summary>The sort control: a drop-down button naming the current order, opening a menu of the orders.</summary>
    public static FrameworkElement SortButton(string selected, Action<string> choose)
    {
        // The label is the display name of the sort whose query equals selected. When nothing
        // matches, FirstOrDefault returns a default tuple whose first item is null, and the label
        // falls back to "Recent".
        string label = Sorts.All.FirstOrDefault(sort => sort.Query == selected).Item1 ?? "Recent";
        MenuFlyout menu = new() { Placement = FlyoutPlacementMode.BottomEdgeAlignedRight };
        foreach ((string name, string value) in Sorts.All)
        {
            // All the items share one GroupName, so only one order shows as checked. Choosing an
            // item hands its query value to the caller rather than changing anything here.
            RadioMenuFlyoutItem item = new()
            {
                Text = name,
                GroupName = "sort",
                IsChecked = value == selected,
            };
            item.Click += (_, _) => choose(value);
            menu.Items.Add(item);
        }

        DropDownButton button = new()
        {
            Content = new TextBlock { Text = label },
            Flyout = menu,
            Padding = new Thickness(11, 4, 8, 5),
            CornerRadius = new CornerRadius(14),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // The automation name includes the current order, so a screen reader announces, for
        // example, "Sort, Recent" instead of just the button text.
        AutomationProperties.SetName(button, $"Sort, {label}");
        ToolTipService.SetToolTip(button, "Sort");
        return button;
    }

    /// <summary>The filter strip: equal-shaped pills, one of them on.</summary>
    public static FrameworkElement Pills(
        ListBrushes brushes,
        IReadOnlyList<(string Label, string Value)> options,
        string selected,
        Action<string> choose)
    {
        StackPanel row = new() { Orientation = Orientation.Horizontal, Spacing = 6 };
        foreach ((string label, string value) in options)
        {
            // The selected pill is drawn inverted, with Ink as its fill and OnInkFill as its text
            // colour. The others use Muted text on Subtle.
            bool on = value == selected;
            Button pill = new()
            {
                Content = Ui.Text(
                    label,
                    new TextStyle(13, FontWeights.Medium, false),
                    on ? brushes[PaletteColor.OnInkFill] : brushes[PaletteColor.Muted],
                    maxLines: 1),
                Background = on ? brushes[PaletteColor.Ink] : brushes[PaletteColor.Subtle],
                BorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(11, 4, 11, 5),
            };
            // A plain Button has no selected state of its own, so the selected pill carries the
            // "Selected" item status for screen readers.
            AutomationProperties.SetName(pill, label);
            if (on)
            {
                AutomationProperties.SetItemStatus(pill, "Selected");
            }

            // Each pill captures its own value, so a click reports that option to the caller.
            // Clicking the pill that is already on still calls choose.
            pill.Click += (_, _) => choose(value);
            row.Children.Add(pill);
        }

        // The strip is never wider than the list: the row overflows sideways instead of squeezing the pills to fit.
        return new ScrollViewer
        {
            Content = row,
            HorizontalScrollMode = ScrollMode.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
            VerticalScrollMode = ScrollMode.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
    }

    /// <summary>The breadcrumb: the folders between the root and the one showing, each one a link.</summary>
    public static FrameworkElement Crumbs(
        IAppWindow window,
        ListBrushes brushes,
        IReadOnlyList<NativeCrumb> crumbs)
    {
        // The row is filled in the order of the crumbs list, and a "/" separator goes before every
        // crumb except the first.
        StackPanel row = new() { Orientation = Orientation.Horizontal };
        for (int index = 0; index < crumbs.Count; index++)
        {
            NativeCrumb crumb = crumbs[index];
            if (index > 0)
            {
                row.Children.Add(new TextBlock
                {
                    Text = "/",
                    Margin = new Thickness(2, 0, 2, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Foreground = brushes[PaletteColor.FaintText],
                });
            }

            // The first crumb has no left padding, so its text lines up with the edge of the
            // content. The later crumbs have 4 on each side of the separator.
            HyperlinkButton link = new()
            {
                Content = Ui.Text(crumb.Name, new TextStyle(13, FontWeights.Normal, false), brushes[PaletteColor.Muted], maxLines: 1),
                Padding = new Thickness(index == 0 ? 0 : 4, 4, 4, 4),
            };
            ToolTipService.SetToolTip(link, $"Open {crumb.Name}");
            // Crumb links route through the navigator with VisitSource.ListSide, the same as
            // folder rows.
            link.Click += (_, _) => window.Navigator.Route(crumb.Url, VisitSource.ListSide);
            row.Children.Add(link);
        }

        // The horizontal ScrollViewer lets a deep path scroll sideways instead of wrapping or
        // being squeezed. The scroll bar is hidden and vertical scrolling is turned off.
        ScrollViewer scroll = new()
        {
            Content = row,
            HorizontalScrollMode = ScrollMode.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
            VerticalScrollMode = ScrollMode.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
        AutomationProperties.SetName(scroll, "Breadcrumb");
        return scroll;
    }

    /// <summary>The row of setup chips, each opening the page behind it.</summary>
    public static FrameworkElement SetupChips(
        IAppWindow window,
        ListBrushes brushes,
        IReadOnlyList<NativeSetupChip> chips)
    {
        StackPanel row = new() { Orientation = Orientation.Horizontal, Spacing = 8 };
        foreach (NativeSetupChip chip in chips)
        {
            StackPanel inner = new() { Orientation = Orientation.Horizontal, Spacing = 5 };
            // A chip whose Kind is "ai" gets one glyph and every other kind gets another.
            inner.Children.Add(Ui.Glyph(
                chip.Kind == "ai" ? "\uE945" : "\uE710",
                11,
                brushes[PaletteColor.Muted]));
            inner.Children.Add(Ui.Text(chip.Label, new TextStyle(13, FontWeights.Normal, false), brushes[PaletteColor.Muted], maxLines: 1));
            Button button = PlainButton(
                new Border
                {
                    BorderBrush = brushes[PaletteColor.CardBorder],
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(17),
                    Padding = new Thickness(10, 6, 12, 6),
                    Child = inner,
                },
                () => Ui.Open(window, chip.Url),
                brushes);
            // The corner radius matches the border's 17 so the hover tint stays pill-shaped. Left
            // alignment replaces PlainButton's Stretch, so each chip only takes its own width in
            // the horizontal row.
            button.CornerRadius = new CornerRadius(17);
            button.HorizontalAlignment = HorizontalAlignment.Left;
            // The spoken name puts "Add" in front of the label, while the label on screen is shown
            // as it is.
            AutomationProperties.SetName(button, $"Add {chip.Label}");
            row.Children.Add(button);
        }

        return new ScrollViewer
        {
            Content = row,
            HorizontalScrollMode = ScrollMode.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
            VerticalScrollMode = ScrollMode.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
    }

    /// <summary>The "instructions apply" row: a summary that reveals the layers in a dialog.</summary>
    public static FrameworkElement InstructionsRow(IAppWindow window, ListBrushes brushes, NativeInstructions instructions)
    {
        int count = instructions.Layers.Count;
        // The block starts with no text because the layered case fills it with inline runs; the
        // other case sets Text directly.
        TextBlock label = Ui.Text(null, new TextStyle(12, FontWeights.Normal, false), brushes[PaletteColor.Muted], maxLines: 0);
        string name;
        // With at least one layer, the row shows a small letter-spaced "AI INSTRUCTIONS" run and
        // then the layer summary. The automation name is built from the same ListText.LayersApply
        // text.
        if (count > 0)
        {
            label.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run
            {
                Text = "AI INSTRUCTIONS",
                Foreground = brushes[PaletteColor.Ink],
                FontWeight = FontWeights.SemiBold,
                FontSize = 11,
                CharacterSpacing = 120,
            });
            label.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run
            {
                Text = "  · " + ListText.LayersApply(count),
            });
            name = "AI instructions, " + ListText.LayersApply(count);
        }
        else
        {
            // With no layers, the row becomes a plain prompt at 13pt, and the prompt text is also
            // used as the accessible name.
            label.Text = "Add AI instructions for this folder";
            label.FontSize = 13;
            name = label.Text;
        }

        label.VerticalAlignment = VerticalAlignment.Center;
        Grid row = new()
        {
            ColumnSpacing = 8,
            Padding = count > 0 ? new Thickness(14, 12, 14, 12) : new Thickness(0, 4, 0, 4),
        };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.Children.Add(Ui.Glyph(
            "\uE945",
            13,
            count > 0 ? brushes[PaletteColor.Accent] : brushes[PaletteColor.Muted]));
        Grid.SetColumn(label, 1);
        row.Children.Add(label);
        FontIcon chevron = Ui.Glyph("\uE76C", 11, brushes[PaletteColor.Muted]);
        Grid.SetColumn(chevron, 2);
        row.Children.Add(chevron);

        UIElement content = count > 0
            ? new Border
            {
                Background = brushes[PaletteColor.Subtle],
                BorderBrush = brushes[PaletteColor.CardBorder],
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Child = row,
            }
            : row;
        // The task from ShowInstructionsAsync is discarded, so the click handler returns at once
        // and the dialog runs on its own. With zero layers that method opens AddUrl instead of
        // showing a dialog.
        Button button = PlainButton(content, () => _ = ShowInstructionsAsync(window, brushes, instructions), brushes);
        button.CornerRadius = new CornerRadius(12);
        AutomationProperties.SetName(button, name);
        return button;
    }

    /// <summary>Every layer in full, with an edit link for each layer that has one.</summary>
    public static async Task ShowInstructionsAsync(
        IAppWindow window,
        ListBrushes brushes,
        NativeInstructions instructions)
    {
        // With no layers there is nothing to show, so this goes straight to the add page when
        // there is one and otherwise does nothing.
        if (instructions.Layers.Count == 0)
        {
            if (instructions.AddUrl is { } url)
            {
                Ui.Open(window, url);
            }

            return;
        }

        // A ContentDialog needs a XamlRoot to attach to, so without one the method returns without
        // showing anything.
        if (window.XamlRoot is null)
        {
            return;
        }

        // Both locals are captured by the Edit link closures. dialog is assigned only after the
        // loop, but the closures read it at click time, when it is already set.
        Uri? chosen = null;
        ContentDialog? dialog = null;
        StackPanel content = new() { Spacing = 14, MaxWidth = 520 };
        foreach (NativeInstructionLayer layer in instructions.Layers)
        {
            StackPanel part = new() { Spacing = 4 };
            // The heading of the layer marked Current gets "(this folder)" added, so the user can
            // tell which layer belongs to the open folder.
            TextBlock heading = Ui.Text(
                layer.Current ? $"{layer.Label} (this folder)" : layer.Label,
                TextStyle.SectionLabel,
                brushes[PaletteColor.Muted],
                maxLines: 0);
            AutomationProperties.SetHeadingLevel(heading, AutomationHeadingLevel.Level3);
            part.Children.Add(heading);
            TextBlock body = Ui.Text(layer.Body, new TextStyle(15, FontWeights.Normal, false), brushes[PaletteColor.Ink], maxLines: 0);
            // Selection is turned on so that the instruction text can be copied from the dialog.
            body.IsTextSelectionEnabled = true;
            part.Children.Add(body);
            if (layer.EditUrl is { } edit)
            {
                // Edit records which layer's URL was chosen and closes the dialog. The URL is
                // opened only after the await below returns.
                part.Children.Add(Ui.LinkButton("Edit", brushes, () =>
                {
                    chosen = edit;
                    dialog?.Hide();
                }));
            }

            content.Children.Add(part);
        }

        // The note about reading order is added only when there are two or more layers, since with
        // one layer there is nothing to order.
        if (instructions.Layers.Count > 1)
        {
            content.Children.Add(Ui.Text(
                "Assistants read these in this order; the ones further down add to or override the ones above.",
                new TextStyle(12, FontWeights.Normal, false),
                brushes[PaletteColor.Muted],
                maxLines: 0));
        }

        // AddUrl wins over EditUrl for the footer action. The primary button's text follows the
        // same choice, and when there is no footer the empty text leaves the dialog without a
        // primary button.
        Uri? footer = instructions.AddUrl ?? instructions.EditUrl;
        dialog = new()
        {
            XamlRoot = window.XamlRoot,
            RequestedTheme = window.Services.Theme.Current,
            Title = "AI instructions",
            Content = new ScrollViewer { Content = content, MaxHeight = 480 },
            CloseButtonText = "Close",
            PrimaryButtonText = footer is null
                ? ""
                : instructions.AddUrl is not null ? "Add overrides for this folder" : "Edit this folder’s instructions",
            DefaultButton = ContentDialogButton.Close,
        };
        // A primary result replaces any Edit choice with the footer URL. Otherwise a URL picked
        // through an Edit link is kept.
        ContentDialogResult? result = await Ui.ShowAsync(dialog);
        if (result == ContentDialogResult.Primary && footer is not null)
        {
            chosen = footer;
        }

        // At most one URL is opened, and only after the dialog has closed.
        if (chosen is not null)
        {
            Ui.Open(window, chosen);
        }
    }

    /// <summary>The card shown where a dashboard section has nothing yet, with its actions.</summary>
    public static FrameworkElement EmptyCard(
        IAppWindow window,
        ListBrushes brushes,
        DashboardEmpty empty)
    {
        StackPanel column = new()
        {
            Spacing = 4,
            HorizontalAlignment = HorizontalAlignment.Center,
            Padding = new Thickness(24, 28, 24, 28),
        };
        // The icon comes from the section's symbol through SymbolGlyphs, drawn at 24 in the
        // faintest palette colour with a small gap below it.
        FontIcon glyph = Ui.Glyph(
            SymbolGlyphs.ForSymbol(empty.Symbol),
            24,
            brushes[PaletteColor.Faint]);
        glyph.Margin = new Thickness(0, 0, 0, 6);
        column.Children.Add(glyph);
        TextBlock title = Ui.Text(empty.Title, new TextStyle(14, FontWeights.Normal, false), brushes[PaletteColor.Muted], maxLines: 0);
        title.TextAlignment = TextAlignment.Center;
        column.Children.Add(title);
        TextBlock description = Ui.Text(empty.Description, new TextStyle(12, FontWeights.Normal, false), brushes[PaletteColor.FaintText], maxLines: 0);
        description.TextAlignment = TextAlignment.Center;
        column.Children.Add(description);

        StackPanel actions = new()
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 10, 0, 0),
        };
        // Each action needs both its label and its URL; if either is missing, that button is left
        // out.
        if (empty.ActionLabel is { } label && empty.ActionUrl is { } url)
        {
            Button button = Ui.IconButton("\uE710", label, label, () => Ui.Open(window, url), brushes[PaletteColor.Accent]);
            button.Background = brushes[PaletteColor.Subtle];
            actions.Children.Add(button);
        }

        if (empty.SecondaryLabel is { } secondary && empty.SecondaryUrl is { } secondaryUrl)
        {
            actions.Children.Add(Ui.LinkButton(secondary, brushes, () => Ui.Open(window, secondaryUrl)));
        }

        // The actions row is added only when it has at least one button, so an empty card gets no
        // extra top margin from the row.
        if (actions.Children.Count > 0)
        {
            column.Children.Add(actions);
        }

        return new Border
        {
            Background = brushes[PaletteColor.Card],
            Opacity = 1,
            BorderBrush = brushes[PaletteColor.CardBorder],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Margin = new Thickness(0, 4, 0, 4),
            MaxWidth = Metrics.ReadableListWidth,
            Child = column,
        };
    }

    /// <summary>Words standing alone where the list would be.</summary>
    public static FrameworkElement EmptyState(
        ListBrushes brushes,
        string message,
        (string Label, Action Run)? action = null,
        (string Label, Action Run)? secondary = null)
    {
        StackPanel column = new()
        {
            Spacing = 12,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(16, 48, 16, 48),
            MaxWidth = 480,
        };
        // Everything before the first newline is the main message and the rest becomes a fainter
        // detail block. For example, "Nothing here\nTry another filter" gives the main text
        // "Nothing here" and the detail "Try another filter". Split always returns at least one
        // element, so lines[0] exists even for an empty message.
        string[] lines = message.Split('\n');
        TextBlock primary = Ui.Text(lines[0], new TextStyle(15, FontWeights.Normal, false), brushes[PaletteColor.Muted], maxLines: 0);
        primary.TextAlignment = TextAlignment.Center;
        column.Children.Add(primary);
        if (lines.Length > 1)
        {
            TextBlock detail = Ui.Text(string.Join("\n", lines.Skip(1)), new TextStyle(14, FontWeights.Normal, false), brushes[PaletteColor.FaintText], maxLines: 0);
            detail.TextAlignment = TextAlignment.Center;
            // The negative top margin pulls the detail closer to the main line than the column's
            // 12 spacing would.
            detail.Margin = new Thickness(0, -6, 0, 0);
            column.Children.Add(detail);
        }

        // Each optional action is shown only when the caller passes one. The primary action
        // becomes a rounded button and the secondary one becomes a link, each running the caller's
        // delegate.
        if (action is var (label, run))
        {
            Button button = new()
            {
                Content = label,
                HorizontalAlignment = HorizontalAlignment.Center,
                CornerRadius = new CornerRadius(16),
                Padding = new Thickness(16, 6, 16, 7),
            };
            button.Click += (_, _) => run();
            column.Children.Add(button);
        }

        if (secondary is var (secondaryLabel, secondaryRun))
        {
            HyperlinkButton link = Ui.LinkButton(secondaryLabel, brushes, secondaryRun);
            link.HorizontalAlignment = HorizontalAlignment.Center;
            column.Children.Add(link);
        }

        // The polite live setting lets screen readers announce the main message when this element
        // appears.
        AutomationProperties.SetLiveSetting(primary, AutomationLiveSetting.Polite);
        return column;
    }

    /// <summary>The indicator while a page loads, tagged with the name it is given.</summary>
    public static FrameworkElement Loading(string name)
    {
        // Every instance has the same Name, "loading". The caller's name is stored in Tag, which
        // is what tells two loading indicators apart.
        return new ProgressRing
        {
            IsActive = true,
            Width = 28,
            Height = 28,
            Margin = new Thickness(0, 48, 0, 48),
            HorizontalAlignment = HorizontalAlignment.Center,
            Name = "loading",
            Tag = name,
        };
    }

    /// <summary>The page title, marked as a first-level heading.</summary>
    public static TextBlock PageTitle(ListBrushes brushes, string title)
    {
        TextBlock block = Ui.Text(title, TextStyle.PageTitle, brushes[PaletteColor.Heading], maxLines: 0);
        // The negative character spacing tightens the large title text.
        block.CharacterSpacing = -25;
        AutomationProperties.SetHeadingLevel(block, AutomationHeadingLevel.Level1);
        return block;
    }

    /// <summary>A muted one-line label, centred vertically.</summary>
    public static TextBlock CountLabel(ListBrushes brushes, string text)
    {
        TextBlock block = Ui.Text(text, new TextStyle(13, FontWeights.Normal, false), brushes[PaletteColor.Muted], maxLines: 1);
        block.VerticalAlignment = VerticalAlignment.Center;
        return block;
    }

    /// <summary>Whether the Control key is held on the current thread.</summary>
    public static bool CtrlDown() => KeyDown(Windows.System.VirtualKey.Control);

    /// <summary>Whether the Shift key is held on the current thread.</summary>
    public static bool ShiftDown() => KeyDown(Windows.System.VirtualKey.Shift);

    private static bool KeyDown(Windows.System.VirtualKey key)
    {
        // The key state is a set of flags, so only the Down bit is tested. A key whose only flag
        // is Locked counts as not held.
        return (Microsoft.UI.Input.InputKeyboardSource.GetKeyStateForCurrentThread(
            key) & Windows.UI.Core.CoreVirtualKeyStates.Down) != 0;
    }
}

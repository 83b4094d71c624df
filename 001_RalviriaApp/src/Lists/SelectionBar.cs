/*
 * Builds the floating bar shown while list items are selected: a live count on the left and action
 * buttons on the right. The constructor lays out one grid, with the count in a star column and
 * each button in its own Auto column, and exposes the result as View for the host to place. The
 * owner calls Update to refresh the count and the enabled state. Resizing View hides or shows the
 * button labels.
 */
using Ralviria.App.Theme;
using Ralviria.Core.Lists;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Ralviria.App.Lists;

public sealed class SelectionBar
{
    /// <summary>
    /// Width of View, in pixels, below which button labels are hidden.
    /// </summary>
    private const double CompactBelow = 520.0;
    private readonly TextBlock _count;
    /// <summary>
    /// Only Move, Archive and Delete; these are the buttons Update enables and disables.
    /// </summary>
    private readonly Button[] _buttons;

    public SelectionBar(ListBrushes brushes, Action move, Action archive, Action delete, Action done,
                        Action? selectAll = null)
    {
        _count = Ui.Text(ListText.Selected(0), new TextStyle(15, FontWeights.SemiBold, false), ListBrushes.White, 1);
        _count.VerticalAlignment = VerticalAlignment.Center;
        // Polite lets screen readers announce count changes without interrupting other speech.
        AutomationProperties.SetLiveSetting(_count, AutomationLiveSetting.Polite);

        // The Select all button exists only when a callback is given.
        var selectButton = selectAll == null ? null : Action("\uE8B3", "Select all", brushes[PaletteColor.OnInk], selectAll, brushes);
        if (selectButton != null) ToolTipService.SetToolTip(selectButton, "Select all (Ctrl+A)");

        _buttons =
        [
            Action("\uE8B7", "Move",    ListBrushes.White,                  move,    brushes),
            Action("\uE7B8", "Archive", ListBrushes.White,                  archive, brushes),
            Action("\uE74D", "Delete",  brushes[PaletteColor.DestructiveOnInk], delete, brushes),
        ];
        var doneButton = Action("\uE711", "Done", brushes[PaletteColor.OnInk], done, brushes);
        ToolTipService.SetToolTip(doneButton, "Done (Esc)");

        // Icon-only under 520px, which also removes the label's width from
        // the click target.
        var labelled = (selectButton != null ? _buttons.Prepend(selectButton) : _buttons).Append(doneButton).ToList();

        var row = new Grid { ColumnSpacing = 4 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.Children.Add(_count);
        // Column 0 holds the count. Buttons fill columns from 1 in order: Select all if present,
        // then Move, Archive, Delete and Done.
        var column = 1;
        foreach (var button in (selectButton != null ? _buttons.Prepend(selectButton) : _buttons).Append(doneButton))
        {
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(button, column++);
            row.Children.Add(button);
        }

        View = new Border
        {
            Background = brushes[PaletteColor.Bar],
            BorderBrush = brushes[PaletteColor.BarEdge],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(18),
            Padding = new Thickness(18, 6, 8, 6),
            Margin = new Thickness(16, 0, 16, 12),
            MaxWidth = Metrics.ReadableListWidth,
            VerticalAlignment = VerticalAlignment.Bottom,
            Child = row
        };
        // Measured on the whole bar: a 480px-wide View is compact and shows icons only, while
        // 600px shows labels.
        View.SizeChanged += (_, args) => Collapse(labelled, args.NewSize.Width < CompactBelow);

        AutomationProperties.SetName(View, "Selection");
        AutomationProperties.SetLandmarkType(View, AutomationLandmarkType.Custom);
        AutomationProperties.SetLocalizedLandmarkType(View, "Selection bar");
    }

    public Border View { get; }

    public void Update(int count, bool selectingAll)
    {
        // While selectingAll is true, the count carries a trailing ellipsis.
        _count.Text = (selectingAll ? ListText.Selected(count) + "…" : ListText.Selected(count));
        // With nothing selected, Move, Archive and Delete are disabled; Select all and Done stay
        // enabled.
        foreach (var button in _buttons) button.IsEnabled = count > 0;
    }

    private static void Collapse(List<Button> buttons, bool compact)
    {
        foreach (var button in buttons)
        {
            // Children[1] is the label that IconButton adds when it is given text. A button with
            // only an icon has one child and is skipped.
            if (button.Content is StackPanel { Children.Count: > 1 } content)
                content.Children[1].Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    private static Button Action(string glyph, string text, Brush foreground, Action run, ListBrushes brushes)
    {
        // The text serves as both the visible label and the accessible name.
        var button = Ui.IconButton(glyph, text, text, run, foreground);
        // Transparent until it's needed, highlighted on hover — the bar
        // floats over anything, so it can't assume a page Background.
        button.Background = ListBrushes.Transparent;
        button.BorderThickness = new Thickness(0);
        // Setting these in the button's own Resources overrides the hover and pressed theme
        // brushes for this button only.
        button.Resources["ButtonBackgroundPointerOver"] = brushes[PaletteColor.BarEdge];
        button.Resources["ButtonBackgroundPressed"] = brushes[PaletteColor.BarEdge];
        button.Resources["ButtonForegroundPointerOver"] = foreground;
        button.Resources["ButtonForegroundPressed"] = foreground;
        return button;
    }
}

using Ralviria.App.Theme;
using Ralviria.Core.Json;
using Ralviria.Core.Lists;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;

namespace Ralviria.App.Lists;

/// <summary>
/// One row of the dashboard's recent-notes list, built as a single segment of the enclosing card.
/// </summary>
public sealed class DashboardNoteRow : ShadedRow, INoteRow
{
    private const double Radius = 12;

    private readonly Border _segment = new()
    {
        BorderThickness = Ui.NoThickness,
        CornerRadius = Ui.NoCornerRadius,
        Padding = new Thickness(16, 12, 16, 12),
    };

    private string? _shown;

    public NativeNote Note { get; private set; } = null!;

    public FrameworkElement View => _segment;

    /// <summary>What a screen reader says for the row.</summary>
    public string? AccessibleName { get; private set; }

    /// <summary>
    /// Build the row's content, rebuilding only when something it shows has changed. Returns whether
    /// content was rebuilt, which repaints the resting tint.
    /// </summary>
    public bool Update(NativeNote note, ListBrushes brushes, bool first, bool last, DateTimeOffset now)
    {
        Note = note;
        var date = ListText.ListDate(note.CreatedAt ?? note.UpdatedAt, now);
        // The key covers every value the row draws, including theme, date text and the first/last
        // position, so a change to any of them forces a rebuild; the unit separator keeps adjacent
        // fields from running together. Location counts only when the note has a container,
        // matching what the row shows.
        var shown = string.Join("\u001F", brushes.Theme, note.Title, note.Favorited, note.Summary,
            note.ContainerId is null ? null : note.Location, note.Author, note.Assistant, note.Stale,
            date, first, last);
        // Returning false leaves the content and tint as they were, so a caller repaints only rows
        // that were rebuilt.
        if (shown == _shown) return false;
        _shown = shown;
        Brushes = brushes;

        // The title leads with a star when the note is a favorite, over at most two lines.
        var title = Ui.Text(null, new TextStyle(15, FontWeights.Medium, false), brushes[PaletteColor.Heading], maxLines: 2);
        if (note.Favorited == true) title.Inlines.Add(new Run { Text = "★ ", Foreground = brushes[PaletteColor.Star] });
        title.Inlines.Add(new Run { Text = note.Title });

        var main = new StackPanel { Spacing = 2 };
        main.Children.Add(title);
        if (note.Summary is { } subtitle)
            main.Children.Add(Ui.Text(subtitle, new TextStyle(13, FontWeights.Normal, false), brushes[PaletteColor.Muted], maxLines: 1));
        var location = new List<string>();
        if (note.ContainerId is not null && note.Location is { } where) location.Add($"in {where}");
        if (note.Author is { } who) location.Add($"by {who}");
        var context = string.Join(" · ", location);
        if (location.Count > 0)
        {
            var contextText = Ui.Text(context, new TextStyle(11, FontWeights.Normal, false), brushes[PaletteColor.Muted], maxLines: 1);
            contextText.Margin = new Thickness(0, 4, 0, 0);
            main.Children.Add(contextText);
        }

        var meta = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 6 };
        if (note.Assistant is not null)
        {
            var badge = Ui.Badge("AI", brushes[PaletteColor.Stale], brushes[PaletteColor.Subtle], TextStyle.Badge);
            ToolTipService.SetToolTip(badge, $"Last written by {note.Assistant}");
            meta.Children.Add(badge);
        }
        meta.Children.Add(Ui.Text(date, TextStyle.RowMeta, brushes[PaletteColor.Muted], maxLines: 1));
        var right = new StackPanel { Spacing = 6, Margin = new Thickness(16, 0, 0, 0) };
        right.Children.Add(meta);
        if (note.Stale)
        {
            var badge = Ui.Badge("Stale", brushes[PaletteColor.Muted], brushes[PaletteColor.Subtle], new TextStyle(11, FontWeights.Normal, false));
            badge.HorizontalAlignment = HorizontalAlignment.Right;
            right.Children.Add(badge);
        }

        // Tick may still sit in the previous build's grid; an element can have only one parent, so
        // it has to be detached before it is added again.
        if (Tick.Parent is Panel oldParent) oldParent.Children.Remove(Tick);
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.Children.Add(Tick);
        Grid.SetColumn(main, 1);
        grid.Children.Add(main);
        Grid.SetColumn(right, 2);
        grid.Children.Add(right);

        // Rows share one card: only the first and last close it with a top or bottom edge and
        // rounded corners.
        _segment.BorderThickness = new Thickness(1, first ? 1 : 0, 1, last ? 1 : 0);
        _segment.CornerRadius = new CornerRadius(first ? Radius : 0, first ? Radius : 0, last ? Radius : 0, last ? Radius : 0);
        _segment.BorderBrush = brushes[PaletteColor.CardBorder];

        // Every row after the first is divided from the one above by a rule across its full width,
        // padding included.
        var content = new Grid();
        // The first row has no row above it, and its top border already closes the card.
        if (!first)
            content.Children.Add(new Border
            {
                Height = 1,
                Background = brushes[PaletteColor.Subtle],
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(-16, -12, -16, 0),
            });
        content.Children.Add(grid);
        _segment.Child = content;

        // The spoken name follows the visual order: title, favorite, summary, context, AI author,
        // date, stale. For example: "Plan, favorite, in Work · by Ana, 2d".
        var name = new List<string> { note.Title };
        if (note.Favorited == true) name.Add("favorite");
        if (note.Summary is not null) name.Add(note.Summary);
        if (context.Length > 0) name.Add(context);
        if (note.Assistant is not null) name.Add($"last written by {note.Assistant}");
        name.Add(date);
        if (note.Stale) name.Add("stale");
        AccessibleName = string.Join(", ", name);

        // Shade runs after Brushes is set, so Paint has a palette to draw with.
        Shade();
        return true;
    }

    protected override void Paint(bool chosen, bool light)
    {
        // Paint can run before the first Update, when there are no brushes yet.
        if (Brushes is null) return;

        _segment.Background = chosen ? Brushes[PaletteColor.ChosenFill]
            : light ? Brushes[PaletteColor.Subtle] : Brushes[PaletteColor.Card];
    }
}

/// <summary>
/// A screen's rows, kept between builds and reused by key.
/// </summary>
public sealed class RowCache<TRow> where TRow : class, INoteRow, new()
{
    private Dictionary<string, TRow> _rows = [];
    /// <summary>
    /// Rows that Get does not request between Begin and End are dropped when End swaps the
    /// dictionaries, while rows that are requested keep their cached state and so skip rebuilds.
    /// </summary>
    private Dictionary<string, TRow> _next = [];

    /// <summary>Start collecting the rows this build uses; <see cref="Get" /> reuses the last build's.</summary>
    public void Begin() => _next = [];

    /// <summary>This build's row for the key, its previous one when it has one.</summary>
    public TRow Get(string key)
    {
        // A key seen before returns the same instance, and its _shown key lets Update skip
        // unchanged content.
        if (!_rows.TryGetValue(key, out var row)) row = new TRow();
        _next[key] = row;
        return row;
    }

    /// <summary>Finish the build, dropping rows the new list no longer shows.</summary>
    public void End() => _rows = _next;

    /// <summary>Forget every row, so the next build starts fresh.</summary>
    public void Clear() => _rows.Clear();
}

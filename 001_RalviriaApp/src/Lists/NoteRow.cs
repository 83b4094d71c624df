/*
 * Draws one note as a list row and keeps its shading in step with marking, hover and selection.
 * ShadedRow holds the four flags and turns them into the two inputs for Paint, while NoteRow
 * supplies Paint and the content. A list calls Update for each note it shows. Update compares a
 * text signature of everything drawn, rebuilds the controls only when that signature changed, and
 * then reapplies the shading.
 */
using Ralviria.App.Theme;
using Ralviria.Core.Json;
using Ralviria.Core.Lists;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace Ralviria.App.Lists;

/// <summary>A list row that shades itself for the marked, hovered and
/// ticked states.</summary>
public abstract class ShadedRow
{
    /// <summary>
    /// Shade reads all four flags together, so each setter changes only its own flags and then
    /// repaints.
    /// </summary>
    private bool _marked, _hovered, _selecting, _ticked;
    private CheckBox? _tick;

    protected ListBrushes Brushes { get; set; } = null!;

    protected abstract void Paint(bool chosen, bool light);

    /// <summary>Pointer leave fires from three places; all three clear the
    /// highlight.</summary>
    protected void TrackHover(UIElement area)
    {
        // Entering sets hover and repaints; the three leave events share one handler, and
        // ClearHover ignores repeats, so several of them firing for one exit repaint only once.
        area.PointerEntered += (_, _) => { _hovered = true; Shade(); };
        area.PointerExited += Leave;
        area.PointerCanceled += Leave;
        area.PointerCaptureLost += Leave;

        void Leave(object? sender, PointerRoutedEventArgs args) => ClearHover();
    }

    /// <summary>Selection mode's checkbox on the row. It takes no input of
    /// its own; the row sets its state.</summary>
    protected CheckBox Tick => _tick ??= new CheckBox
    {
        IsHitTestVisible = false, IsTabStop = false,
        MinWidth = 0, Padding = new Thickness(0),
        Margin = new Thickness(0, 0, 10, 0),
        VerticalAlignment = VerticalAlignment.Center,
        Visibility = Visibility.Collapsed,
    };

    public void SetMarked(bool marked)
    {
        // Unchanged marking returns early to skip a repaint; SetTicking has no such check and
        // always repaints.
        if (_marked == marked)
        {
            return;
        }

        _marked = marked;
        Shade();
    }

    /// <summary>Shows the check while selecting, when the row can be ticked,
    /// and reflects whether it is ticked.</summary>
    public void SetTicking(bool selecting, bool ticked, bool canTick)
    {
        _selecting = selecting;
        _ticked = ticked;
        // Visibility needs both selecting and canTick, while IsChecked is set from ticked either
        // way.
        Tick.Visibility = selecting && canTick ? Visibility.Visible : Visibility.Collapsed;
        Tick.IsChecked = ticked;
        Shade();
    }

    public void ClearHover()
    {
        if (!_hovered)
        {
            return;
        }

        _hovered = false;
        Shade();
    }

    /// <summary>
    /// Selection mode hides the marked look and lights ticked rows instead: marked, selecting and
    /// ticked gives chosen false and light true, so the row takes the subtle fill rather than the
    /// chosen one. Hover lights a row in either mode.
    /// </summary>
    protected void Shade() => Paint(_marked && !_selecting, _hovered || (_selecting && _ticked));
}

/// <summary>One note row, wired to whatever list it is shown in.</summary>
public sealed class NoteRow : ShadedRow, INoteRow
{
    private readonly StackPanel _root = new() { Spacing = 0 };
    private readonly Border _card = new() { Padding = Metrics.RowPadding };
    private string? _shown;

    public NativeNote Note { get; private set; } = null!;
    public FrameworkElement View => _root;

    public string AccessibleName { get; private set; } = null!;

    /// <returns>Whether the row was rebuilt. When it is not, the caller's
    /// pointer events still point at its controls.</returns>
    public bool Update(
        NativeNote note,
        ListBrushes brushes,
        bool showLocation,
        (string Label, int Count)? month,
        DateTimeOffset now)
    {
        // Note is replaced before the signature check, so a reused row still gives the newest note
        // to anything that reads it, even when nothing visible changed.
        Note = note;

        var age = ListText.RelativeAge(note.UpdatedAt, now);
        // The signature joins every value the build draws, including the theme, the age text and
        // the month heading, so a theme switch or an age that rolls over forces a rebuild;
        // location counts only when it is shown.
        var signature = string.Join(
            "\u001F",
            brushes.Theme,
            note.Title,
            note.Favorited,
            note.Summary,
            note.Snippet,
            note.Stale,
            note.TeamName,
            showLocation ? note.Location : null,
            note.Author,
            string.Join(",", note.Tags),
            note.Assistant,
            age,
            month?.Label,
            month?.Count);

        if (signature == _shown)
        {
            return false;
        }

        // Brushes is stored only on a rebuild; since the theme is part of the signature, a changed
        // theme always reaches this line.
        _shown = signature;
        Brushes = brushes;
        Build(note, showLocation, month, age);
        // Repaints the card with the newly stored brushes; on the first build, this is also when
        // earlier marking or hover first shows.
        Shade();
        return true;
    }

    private void Build(NativeNote note, bool showLocation, (string Label, int Count)? month, string age)
    {
        var theme = Brushes;

        var title = Ui.Text(null, TextStyle.RowTitle, theme[PaletteColor.Ink], maxLines: 2);
        if (note.Favorited == true)
        {
            title.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run { Text = "★ ", Foreground = theme[PaletteColor.Star] });
        }
        title.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run { Text = note.Title });

        // Recency sits top-aligned beside the title, so a title on two lines
        // does not pull it down.
        var meta = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(12, 3, 0, 0) };
        if (note.Assistant is not null)
        {
            var mark = Ui.Badge("AI", theme[PaletteColor.Stale], theme[PaletteColor.Subtle], TextStyle.Badge);
            ToolTipService.SetToolTip(mark, $"Last written by {note.Assistant}");
            meta.Children.Add(mark);
        }
        meta.Children.Add(Ui.Text(age, TextStyle.RowMeta, theme[PaletteColor.Muted], maxLines: 1));

        var head = new Grid();
        head.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        head.Children.Add(title);
        Grid.SetColumn(meta, 1);
        head.Children.Add(meta);

        var copy = new StackPanel { Spacing = 6 };
        copy.Children.Add(head);

        var richSnippet = note.Snippet;
        var summary = note.Summary;

        // A search snippet stands in for the summary; its marked words are
        // drawn in the ink colour at semibold weight.
        if (richSnippet is not null)
        {
            // The snippet's parts are flattened into plain text for summary, which feeds both the
            // bare check and the accessible name, even though the row draws the parts as separate
            // runs.
            var parts = ListText.SnippetParts(richSnippet);
            summary = string.Concat(parts.Select(part => part.Text));
            var tagged = Ui.Text(null, TextStyle.RowSummary, theme[PaletteColor.Muted], maxLines: 2);

            foreach (var (text, matched) in parts)
            {
                var run = new Microsoft.UI.Xaml.Documents.Run { Text = text };

                if (matched)
                {
                    run.Foreground = theme[PaletteColor.Ink];
                    run.FontWeight = FontWeights.SemiBold;
                    run.FontFamily = Fonts.Sans(FontWeights.SemiBold);
                }

                tagged.Inlines.Add(run);
            }

            copy.Children.Add(tagged);
        }
        else if (note.Summary is { } plain)
        {
            copy.Children.Add(Ui.Text(plain, TextStyle.RowSummary, theme[PaletteColor.Muted], maxLines: 2));
        }

        // Badges and the byline share one line; when the last piece is text
        // it takes the remaining width.
        var footer = new Grid { ColumnSpacing = Metrics.BadgeSpacing, Margin = new Thickness(0, 4, 0, 0) };
        var pieces = new List<FrameworkElement>();
        if (note.Stale)
        {
            pieces.Add(Ui.Badge("Stale", theme[PaletteColor.Muted], theme[PaletteColor.Subtle]));
        }

        if (note.TeamName is { } team)
        {
            pieces.Add(Ui.Badge(team, theme[PaletteColor.Team], theme[PaletteColor.TeamFill]));
        }

        if (showLocation && note.Location is { } location)
        {
            pieces.Add(Ui.Badge(location, theme[PaletteColor.Muted], theme[PaletteColor.Subtle]));
        }

        var tail = new List<string>();
        if (note.Author is { } author)
        {
            tail.Add("by " + author);
        }

        if (note.Tags.Count > 0)
        {
            tail.Add(string.Join(", ", note.Tags));
        }

        if (tail.Count > 0)
        {
            var byline = Ui.Text(string.Join("  ·  ", tail), TextStyle.RowMeta, theme[PaletteColor.Muted], maxLines: 1);
            byline.VerticalAlignment = VerticalAlignment.Center;
            pieces.Add(byline);
        }

        // Each piece gets its own column, and only a final TextBlock takes the star width. With
        // the byline last, the columns before it stay Auto and the byline fills what is left.
        for (var index = 0; index < pieces.Count; index++)
        {
            var last = index == pieces.Count - 1 && pieces[index] is TextBlock;
            footer.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = last ? new GridLength(1, GridUnitType.Star) : GridLength.Auto,
            });
            Grid.SetColumn(pieces[index], index);
            footer.Children.Add(pieces[index]);
        }

        // An empty footer is left out, so the stack adds no spacing or top margin for it.
        if (pieces.Count > 0)
        {
            copy.Children.Add(footer);
        }

        // A row with neither summary nor footer gets tighter padding. The
        // tick moves into this build's grid, to the left of the text.
        var bare = summary is null && pieces.Count == 0;
        // A XAML element can have only one parent, so the shared Tick is taken out of the previous
        // build's grid before it joins the new one; adding it while still attached would throw.
        if (Tick.Parent is Panel previous)
        {
            previous.Children.Remove(Tick);
        }
        var split = new Grid();
        split.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        split.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        split.Children.Add(Tick);
        Grid.SetColumn(copy, 1);
        split.Children.Add(copy);
        // When there is a snippet, summary comes from it, and string.Concat gives an empty string
        // rather than null, so every snippet row keeps the normal padding.
        _card.Padding = bare ? new Thickness(16, 11, 16, 11) : Metrics.RowPadding;
        _card.Child = split;

        // The root is refilled each time: an optional month heading, then the same reused card.
        _root.Children.Clear();

        // The heading draws the label, then the counted text in a fainter run at normal weight; it
        // appears only on rows that are given a month.
        if (month is { } heading)
        {
            var headingText = Ui.Text(null, TextStyle.SectionLabel, theme[PaletteColor.Muted], maxLines: 1);
            headingText.CharacterSpacing = 140;
            headingText.Margin = new Thickness(0, 14, 0, 8);
            headingText.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run { Text = heading.Label });
            headingText.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run
            {
                Text = "  " + ListText.Counted(heading.Count, "note"),
                Foreground = theme[PaletteColor.FaintText],
                FontWeight = FontWeights.Normal,
            });

            _root.Children.Add(headingText);
        }

        _root.Children.Add(_card);

        // The accessible name follows the visual order: a favorited, stale note reads its title,
        // then "favorite", its summary and "stale", with the age always last.
        var name = new List<string> { note.Title };
        if (note.Favorited == true)
        {
            name.Add("favorite");
        }

        if (summary is not null)
        {
            name.Add(summary);
        }

        if (note.Stale)
        {
            name.Add("stale");
        }

        if (note.TeamName is not null)
        {
            name.Add(note.TeamName);
        }

        if (showLocation && note.Location is not null)
        {
            name.Add("in " + note.Location);
        }

        name.AddRange(tail);

        if (note.Assistant is not null)
        {
            name.Add($"last written by {note.Assistant}");
        }

        name.Add(age);
        AccessibleName = string.Join(", ", name);
    }

    // A chosen row takes the chosen fill and border; otherwise a lit row
    // takes the subtle fill over the plain background.
    protected override void Paint(bool chosen, bool light)
    {
        // Until the first Update sets Brushes there is nothing to paint with, so state changes
        // before then are only recorded.
        if (Brushes is null)
        {
            return;
        }

        // Chosen wins over light, and the border only switches between the chosen border and the
        // row border, so hover changes only the fill.
        _card.Background = chosen
            ? Brushes[PaletteColor.ChosenFill]
            : (light ? Brushes[PaletteColor.Subtle] : Brushes[PaletteColor.Background]);
        _card.BorderBrush = chosen
            ? Brushes[PaletteColor.ChosenBorder]
            : Brushes[PaletteColor.RowBorder];
    }
}

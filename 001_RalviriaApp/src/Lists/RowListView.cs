using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Ralviria.App.Contracts;
using Ralviria.App.Services;
using Ralviria.Core.Json;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.ApplicationModel.DataTransfer;

namespace Ralviria.App.Lists;

/// <summary>One kindoflist presentation: flat notes, optionally under day headers.</summary>
public sealed class RowListView
{
    public const double BottomClearance = 24;

    // Every note container is driven straight off the pointer, so a click has
    // two paths into the open: the container's own tap, and the ListView's
    // ItemClick. Both fire, often within a millisecond or two, and the open
    // is not idempotent: opening while the note is already open closes it
    // again. Remembered because two genuine clicks cannot come this close
    // together; the system's double-click interval is the honest measure of
    // that, read once since it never changes under a running process.
    [DllImport("user32.dll")]
    private static extern uint GetDoubleClickTime();

    private static readonly long DoubleClickTime = ReadDoubleClickTime();
    private INoteRow _lastInvoked;
    private long _lastInvokedAt;
    private ScrollViewer _scroller;

    public RowListView()
    {
        List = new ListView
        {
            SelectionMode = ListViewSelectionMode.None,
            IsItemClickEnabled = true,
            CanDragItems = true,
            IsTabStop = false,
            Padding = new Thickness(0, 0, 0, BottomClearance),
            ItemContainerStyle = ContainerStyle(),
            // The default additions lift and settle a row whenever one is
            // added, and at day-header count that is an ocean of motion the
            // eye has to track while the viewport holds still. Inline notes
            // open in that same way, so additions simply happen.
            ItemContainerTransitions = new TransitionCollection(),
        };

        // Presses stay flat: the hover tint is the row's own, and no
        // framework transition may ease the resting colour through the
        // press colours on the way.
        foreach (var key in new[]
                 {
                     "ListViewItemBackgroundPointerOver",
                     "ListViewItemBackgroundPressed",
                     "ListViewItemBackgroundSelected",
                     "ListViewItemBackgroundSelectedPointerOver",
                     "ListViewItemBackgroundSelectedPressed",
                 })
            List.Resources[key] = ListBrushes.Transparent;

        List.ItemClick += (_, args) =>
        {
            if (EntryOf(ClickedRow.Container(args.ClickedItem))?.Note is not { } note)
                return;

            // TickCount64 does not wrap, so the subtraction stays valid for long sessions.
            var now = Environment.TickCount64;
            // Same note within the double-click interval is treated as the second path of one
            // click; a different note, or a later click, always opens.
            if (ReferenceEquals(note, _lastInvoked) && now - _lastInvokedAt < DoubleClickTime)
                return;

            _lastInvoked = note;
            _lastInvokedAt = now;
            NoteInvoked?.Invoke(note);
        };

        // Tab order only moves between notes; everything else in a row is
        // reached by arrow key or by direct interaction. The container is the
        // preview's sender too, so each row is asked rather than assumed.
        List.PreviewKeyDown += (_, args) =>
        {
            if (args.OriginalSource is DependencyObject source
                && (ReferenceEquals(source, List) || NoteContainerOf(source) is not null))
                KeyPressed?.Invoke(args);
        };

        // The drag carries what the grabbed note stands for: its selection,
        // or just the note itself.
        List.DragItemsStarting += (_, args) =>
        {
            var notes = args.Items
                .Select(EntryOf)
                .Select(entry => entry?.Note)
                .OfType<INoteRow>()
                .ToList();

            // Only the first grabbed note decides what is carried; the callback expands it to its
            // selection.
            var carried = notes.Count == 0 || DragNotes is null ? null : DragNotes(notes[0]);

            // A drag with nothing to carry is cancelled rather than started empty.
            if (carried is null || carried.Count == 0)
            {
                args.Cancel = true;
                return;
            }

            NoteDrag.Put(args.Data, carried);
        };

        List.DragItemsCompleted += (_, _) =>
        {
            NoteDrag.End();

            // Every row the drag passed over may still show the hover tint;
            // a container recycled mid-drag would keep it forever, so the
            // indicators are cleared wholesale rather than ended once per
            // carried note.
            foreach (var note in NoteRows)
                note.ClearHover();
        };

        List.Loaded += (_, _) =>
        {
            // Loaded can fire again after the list is re-parented; the guard keeps ViewChanged
            // from being subscribed twice.
            if (_scroller is not null)
                return;

            _scroller = Ui.FindDescendant<ScrollViewer>(List);
            if (_scroller is not null)
                _scroller.ViewChanged += (_, _) => CheckNearEnd();
        };
    }

    private static long ReadDoubleClickTime()
    {
        try
        {
            return GetDoubleClickTime();
        }
        catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
        {
            // Fallback interval in milliseconds when the user32 call cannot be bound.
            return 500;
        }
    }

    public ListView List { get; }

    public event Action<INoteRow> NoteInvoked;
    public event Action<KeyRoutedEventArgs> KeyPressed;
    public event Action NearEnd;

    /// <summary>Fills a container's context menu. Called when it opens.</summary>
    public Action<INoteRow, MenuFlyout> MenuFor { get; set; }

    /// <summary>
    ///     The notes a drag of this note carries: the selection it belongs
    ///     to, or just the one note when it is not selected.
    /// </summary>
    public Func<INoteRow, IReadOnlyList<NativeNote>> DragNotes { get; set; }

    public object Header
    {
        get => List.Header;
        set
        {
            // Whoever reloads while a header control still owns the focus
            // would otherwise drop it through the side door of a removal.
            var focused = List.Header as DependencyObject;
            // Read before the header is replaced, since afterwards the old header is out of the
            // tree and focus can no longer be traced into it.
            var keep = focused is not null && FocusIsWithin(focused);

            List.Header = value;
            if (keep) FocusSomewhere(null);
        }
    }

    public object Footer
    {
        get => List.Footer;
        set
        {
            // Reassigning the same footer would still re-template it, so an identical value is
            // ignored.
            if (!ReferenceEquals(List.Footer, value))
                List.Footer = value;
        }
    }

    public IEnumerable<INoteRow> NoteRows => List.Items
        .OfType<ListViewItem>()
        .Select(item => (item.Tag as RowEntry)?.Note)
        .OfType<INoteRow>();

    /// <summary>
    ///     The note the restored focus should land on once the rows are in —
    ///     the one the user left, wherever the new order put it — when the
    ///     last keystroke took nothing with it. Null when there is none.
    /// </summary>
    public Func<INoteRow> PreferredFocus { get; set; }

    /// <summary>
    ///     Brings the rows in line with the entries, in place: containers
    ///     that are still there keep their positions and their scrolling,
    ///     and only the difference between the old list and the new one
    ///     changes anything on screen.
    /// </summary>
    public void SetRows(IReadOnlyList<RowEntry> entries)
    {
        // Only the first entry for a key is used; a later duplicate would otherwise claim the same
        // position and break the increasing-run match.
        var ordered = new List<RowEntry>(entries.Count);
        var seen = new HashSet<string>();
        foreach (var entry in entries)
            if (seen.Add(entry.Key))
                ordered.Add(entry);

        var items = List.Items;
        // Captured before anything is removed, since removal may take the focused container with
        // it and leave no index to return near.
        var index = FocusedItemIndex();
        var old = items.OfType<ListViewItem>().ToList();

        // The new place of everything kept, read off their current keys.
        var positions = new Dictionary<string, int>();
        for (var i = 0; i < ordered.Count; i++)
            positions[ordered[i].Key] = i;

        var order = old
            .Select(item =>
                item.Tag is RowEntry entry && positions.TryGetValue(entry.Key, out var pos) ? pos : -1);

        // Whatever the longest increasing run of those keeps still belongs
        // relative to one another. Everything outside it is what moved, and
        // only what moved is taken out and put back.
        var keeps = LongestIncreasing(order.ToList());
        // Removal runs from the end so the indices in the kept set and in the old list still match
        // the live collection while earlier items are taken out.
        for (var i = old.Count - 1; i >= 0; i--)
        {
            if (keeps.Contains(i)) continue;

            var item = old[i];
            items.RemoveAt(i);

            // The element may be reused by a new container, so it must not
            // leave with the old one.
            item.Content = null;
        }

        // After removal the kept containers are already in their relative order, so walking the
        // new order and inserting wherever the key differs places every moved or new row without
        // disturbing the kept ones.
        for (var i = 0; i < ordered.Count; i++)
        {
            var entry = ordered[i];
            if (i < items.Count && items[i] is ListViewItem kept && kept.Tag is RowEntry was
                && was.Key == entry.Key)
            {
                Fill(kept, entry);
                continue;
            }

            var created = new ListViewItem();
            Fill(created, entry);
            items.Insert(i, created);
        }

        // Whatever is left over past the new rows is cut off at the end.
        while (items.Count > ordered.Count)
            items.RemoveAt(items.Count - 1);

        // Only acts when the rebuild actually lost focus; focus still within the list is left
        // where it is.
        if (index is { } before && !HasFocus)
            FocusNear(before);

        // Loading is not scrolling, so the page behind the full floor would
        // otherwise wait for a gesture that may never come: once the layout
        // passes have run, the full viewport is known and any headroom left
        // below it is filled.
        List.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, CheckNearEnd);
    }

    public void Reveal(INoteRow row, bool focus)
    {
        var container = ContainerOf(row);
        if (container is null) return;

        List.ScrollIntoView(container);
        if (focus) container.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// A tiling whose focus stranded somewhere outside the page lands on its
    /// first note. False when there is no note to land on.
    /// </summary>
    public bool FocusFirstNote()
    {
        var note = NoteRows.FirstOrDefault();
        if (note is null) return false;

        Reveal(note, focus: true);
        return true;
    }

    /// <summary>
    ///     Puts the keyboard back on the page after its rows were rebuilt:
    ///     the given row, or the preferred note, or the first one.
    /// </summary>
    public void FocusSomewhere(INoteRow row)
    {
        var note = row ?? PreferredFocus?.Invoke() ?? NoteRows.FirstOrDefault();
        if (note is not null)
            Reveal(note, focus: true);
    }

    public bool HasFocus => FocusIsWithin(List);

    public void CheckNearEnd()
    {
        if (_scroller is null) return;

        // Within a viewport of the end, or a fixed floor on short pages.
        var margin = Math.Max(_scroller.ViewportHeight, 400d);
        // Example: a viewport of 300 gives a margin of 400, so NearEnd fires once 400 or fewer
        // pixels remain below the view.
        if (_scroller.ScrollableHeight - _scroller.VerticalOffset <= margin)
            NearEnd?.Invoke();
    }

    private bool FocusIsWithin(DependencyObject root)
    {
        if (List.XamlRoot is null) return false;
        return FocusManager.GetFocusedElement(List.XamlRoot) is DependencyObject element
               && Ui.IsWithin(element, root);
    }

    /// <summary>
    /// Where focus sits among the rows, counting both the note's own container
    /// and anything nested inside it.
    /// </summary>
    private int? FocusedItemIndex()
    {
        // GetFocusedElement needs a XamlRoot, which is null before the list is in a window.
        var focused = List.XamlRoot is null ? null : FocusManager.GetFocusedElement(List.XamlRoot) as DependencyObject;
        if (focused is null) return null;

        // Falls back to any container so focus on a header row still yields its index.
        var container = NoteContainerOf(focused) ?? ContainerAncestor(focused);
        if (container is null) return null;

        var index = List.Items.IndexOf(container);
        return index < 0 ? null : index;
    }

    /// <summary>The nearest note within reach of a position that emptied out.</summary>
    private void FocusNear(int index)
    {
        var items = List.Items.OfType<ListViewItem>().ToList();
        // Tries the same index, then one above, then one further below and above, so the nearest
        // note wins, with the lower slot checked first at each distance.
        // The reach covers the old index too, since the rows above may be all that is left.
        for (var distance = 0; distance < Math.Max(index, items.Count); distance++)
        foreach (var candidate in new[] { index + distance, index - distance - 1 })
        {
            if (candidate < 0 || candidate >= items.Count) continue;
            // Header rows have no note and are skipped, so focus never lands on one.
            if ((items[candidate].Tag as RowEntry)?.Note is null) continue;

            items[candidate].Focus(FocusState.Programmatic);
            return;
        }
    }

    private ListViewItem ContainerOf(INoteRow row) => List.Items
        .OfType<ListViewItem>()
        .FirstOrDefault(item => ReferenceEquals((item.Tag as RowEntry)?.Note, row));

    /// <summary>
    ///     The container of a note row holding this element — but only when
    ///     the container still holds a note.
    /// </summary>
    private ListViewItem NoteContainerOf(DependencyObject element)
    {
        var container = ContainerAncestor(element);
        return container is not null && (container.Tag as RowEntry)?.Note is not null ? container : null;
    }

    private ListViewItem ContainerAncestor(DependencyObject element)
    {
        // Stops at the list itself so an element outside any row does not climb to unrelated
        // ancestors.
        while (element is not null && !ReferenceEquals(element, List))
        {
            // The Items check excludes containers of nested lists inside a row.
            if (element is ListViewItem { } container && List.Items.Contains(container))
                return container;

            element = VisualTreeHelper.GetParent(element);
        }

        return null;
    }

    private void Fill(ListViewItem container, RowEntry entry)
    {
        // Reused containers carry old handlers; routing through Tag lets the
        // row identity change without re-subscribing anything.
        container.Tag = entry;

        // An element still held by another container is taken out of it
        // first, so it is never parented in two at once.
        if (!ReferenceEquals(container.Content, entry.Element))
        {
            // Detaching from the previous owner first avoids the element having two parents, which
            // XAML rejects.
            if (entry.Element.Parent is ContentControl { } old && !ReferenceEquals(old, container))
                old.Content = null;

            container.Content = entry.Element;
        }

        if (entry.Note is { } note)
        {
            AutomationProperties.SetName(container, note.AccessibleName);
            container.IsTabStop = true;

            // The menu is created once per container and reads the current Tag when opening, so a
            // recycled container shows the menu for its new note.
            if (container.ContextFlyout is null)
            {
                var menu = new MenuFlyout();
                menu.Opening += (_, _) =>
                {
                    // Cleared on every opening so items from an earlier note or earlier opening do
                    // not accumulate.
                    menu.Items.Clear();
                    if (container.Tag is RowEntry { Note: { } current })
                        MenuFor?.Invoke(current, menu);
                };

                container.ContextFlyout = menu;
            }
        }
        else
        {
            // Header rows leave the tab order and lose their name and menu, so a container reused
            // from a note carries none of them over.
            AutomationProperties.SetName(container, null);
            container.IsTabStop = false;
            container.ContextFlyout = null;
        }
    }

    /// <summary>
    ///     The indices that keep still: the longest run whose new positions
    ///     rise in order. Items without a new position never belong to it.
    /// </summary>
    private static HashSet<int> LongestIncreasing(IReadOnlyList<int> order)
    {
        var tails = new List<int>();   // indices, ascending by order value
        var previous = new int[order.Count];

        for (var i = 0; i < order.Count; i++)
        {
            previous[i] = -1;
            if (order[i] < 0) continue;

            int lo = 0, hi = tails.Count;
            while (lo < hi)
            {
                var mid = (lo + hi) / 2;
                // Strictly less-than, so an equal value replaces the tail rather than extending
                // the run; positions are unique after de-duplication, so this only decides how
                // ties would fall.
                if (order[tails[mid]] < order[i]) lo = mid + 1;
                else hi = mid;
            }

            // Records the predecessor at insertion time; a later tail overwrite does not rewrite
            // it, which is what keeps the reconstructed run consistent.
            if (lo > 0) previous[i] = tails[lo - 1];
            if (lo == tails.Count) tails.Add(i);
            else tails[lo] = i;
        }

        var keep = new HashSet<int>();
        // Walks back from the tail of the longest run through the predecessor links; with no rows
        // that have a new position, the set stays empty and every old container is removed.
        for (var at = tails.Count == 0 ? -1 : tails[^1]; at >= 0; at = previous[at])
            keep.Add(at);

        return keep;
    }

    /// <summary>
    ///     The entry behind an item: a container's tag, or the entry itself.
    /// </summary>
    private static RowEntry EntryOf(object item) => item switch
    {
        ListViewItem { Tag: RowEntry { } e } => e,
        RowEntry { } e => e,
        _ => null,
    };

    /// <summary>
    /// A stretch across the column: the theme's own padding and minimum size
    /// are there for desktop pointers, and the vertical padding indents a
    /// hovered row into a plate of its own.
    /// </summary>
    private static Style ContainerStyle()
    {
        var style = new Style(typeof(ListViewItem));
        // Horizontal padding only; vertical padding is zero so row height comes from the content.
        style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(20, 0, 20, 0)));
        style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        // Zero minimum height lets short rows such as day headers size to their content.
        style.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 0d));
        style.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0)));
        return style;
    }
}

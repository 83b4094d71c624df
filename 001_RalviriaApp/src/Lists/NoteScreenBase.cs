/*
 * Provides the behaviour the list screens share. It builds a two-row grid, with an optional header
 * area above a row list, and wires row clicks, keys and context menus. It also tracks which note
 * is marked as open in the pane. Subclasses supply rows through Refresh, Render and CancelLoads
 * and own the selection state; this base calls them when the theme changes, folders are
 * reorganized, the screen reappears, the pane starts or stops showing beside the list, or a write
 * finishes. Archive, delete and move all run through FileAsync, which removes rows early, writes
 * with the CSRF token, refreshes and offers Undo.
 */
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Windows.System;
using Ralviria.App.Contracts;
using Ralviria.App.Theme;
using Ralviria.Core.Api;
using Ralviria.Core.Auth;
using Ralviria.Core.Json;
using Ralviria.Core.Lists;
using Ralviria.Core.Routing;

namespace Ralviria.App.Lists;

/// <summary>
/// What the list screens have in common: a row list, the note pane opened from
/// it, and selecting rows to move, archive or delete them. Shared by the notes
/// list and the dated lists, which differ in where their rows come from.
/// </summary>
public abstract class NoteScreenBase : INativeListScreen, IListSideScreen, IDisposable
{
    /// <summary>
    /// Bar shown while selecting. It is non-null exactly while it sits in _listArea, which
    /// StopSelecting relies on to know there is a bar to remove even after the selection has ended.
    /// </summary>
    private SelectionBar? _bar;
    /// <summary>
    /// Button from the last SelectButton call, kept so UpdateTicks can relabel it between Select
    /// and Done.
    /// </summary>
    private Button? _selectButton;
    /// <summary>
    /// Flash from a returning form, held until this screen is on top so the toast does not appear
    /// behind another screen.
    /// </summary>
    private NativeFlash? _pendingFlash;
    private bool _disposed;

    /// <summary>
    /// The handlers are kept in fields so Dispose can unsubscribe the same delegate instances it
    /// subscribed.
    /// </summary>
    private readonly EventHandler _themeChanged;
    private readonly EventHandler _foldersOrganized;
    private readonly EventHandler _windowClosed;
    private readonly Grid _root = new();
    private readonly Grid _listArea = new();
    /// <summary>
    /// Last seen BesidePane value. It starts false, so the first resize while the pane shows beside
    /// the list triggers a rebuild.
    /// </summary>
    private bool _wasBesidePane;

    protected NoteScreenBase(IAppServices services, IAppWindow window, ListRoute route)
    {
        Services = services;
        Window = window;
        Route = route;
        Brushes = ListBrushes.For(services.Theme.Current);

        Rows = new RowListView();
        Rows.NoteInvoked += RowInvoked;
        Rows.KeyPressed += KeyPressed;
        // While selecting, the menu holds only Select or Deselect and Done selecting. The toggle
        // entry is left out for a row that is neither ticked nor selectable by the current
        // selection.
        Rows.MenuFor = (row, menu) =>
        {
            if (!IsSelecting)
            {
                new NoteActions(this, row.Note).Fill(menu, Brushes);
                return;
            }

            var on = Selection.Contains(row.Note.Id);
            if (on || Selection.CanSelect(row.Note))
            {
                menu.Items.Add(ListParts.MenuItem(on ? "Deselect" : "Select", "\uE73E", () => Toggle(row.Note)));
            }
            menu.Items.Add(ListParts.MenuItem("Done selecting", "\uE711", StopSelecting));
        };
        Rows.DragNotes = DragNotesFor;

        Rows.NearEnd += NearEnd;
        // Focus prefers the row whose URL path equals the marked note's path, so query and
        // fragment differences are ignored.
        Rows.PreferredFocus = () => Marked is { } marked
            ? Rows.NoteRows.FirstOrDefault(row => row.Note.Url.AbsolutePath == marked.AbsolutePath)
            : null;

        // Row 0 sizes to whatever SetTop places there; row 1 takes the remaining height for the
        // list area.
        _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        _listArea.Children.Add(Rows.List);
        Grid.SetRow(_listArea, 1);
        _root.Children.Add(_listArea);
        _root.Background = Brushes[PaletteColor.Background];
        _root.SizeChanged += (_, _) => Resized();

        // The accessible name drops every "The " from the route noun, so "The Notes" becomes
        // "Notes".
        AutomationProperties.SetName(Rows.List, route.Noun.Replace("The ", "", StringComparison.Ordinal));

        // An open bar is rebuilt so it picks up the new brushes, and then the header is rebuilt
        // too.
        _themeChanged = (_, _) =>
        {
            Brushes = ListBrushes.For(Services.Theme.Current);
            _root.Background = Brushes[PaletteColor.Background];
            if (_bar is not null)
            {
                ShowBar();
            }
            Render(rebuildHeader: true);
        };
        Services.Theme.Changed += _themeChanged;

        // The refresh is queued on the root's dispatcher and checks disposal and top position only
        // when it runs, because either may have changed by then. Nothing happens if the root has
        // no queue.
        _foldersOrganized = (_, _) => _root.DispatcherQueue?.TryEnqueue(() =>
        {
            if (!_disposed && IsTop)
            {
                Refresh();
            }
        });
        Services.Api.FoldersOrganized += _foldersOrganized;

        // Closing the window disposes the screen, so its handlers on the shared services do not
        // outlive it.
        _windowClosed = (_, _) => Dispose();
        Window.Closed += _windowClosed;
    }

    public IAppServices Services { get; }
    public IAppWindow Window { get; }
    protected ListBrushes Brushes { get; private set; }
    protected RowListView Rows { get; }
    protected Uri? Marked { get; private set; }
    /// <summary>
    /// Whether Appeared has run before; the first appearance does not refresh.
    /// </summary>
    protected bool HasAppeared { get; private set; }
    protected bool IsTop => Window.ListSide.Top == this;
    /// <summary>Whether the note pane sits beside, rather than upon, whatever a list shows.</summary>
    protected bool BesidePane => Window.PaneState.ShowsPane;

    public abstract Uri Url { get; }
    public abstract string Title { get; }
    public ListRoute Route { get; protected set; }
    public bool HasNotePane => Route.HasNotePane;
    public FrameworkElement View => _root;
    public bool HasKeyboardFocus => Rows.HasFocus;
    public event EventHandler? Changed;

    public virtual Task<Uri?> NewNoteUrlAsync()
    {
        return Task.FromResult<Uri?>(null);
    }

    /// <summary>
    /// The session is forgotten on every appearance, but only later appearances refresh. Any held
    /// flash is shown afterwards, and listeners hear Changed.
    /// </summary>
    public void Appeared()
    {
        Services.Api.ForgetSession();
        if (HasAppeared)
        {
            Refresh();
        }
        HasAppeared = true;
        ShowPendingFlash();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void Disappeared()
    {
        StopSelecting();
    }

    public void Reload(bool force = true)
    {
        Refresh();
    }

    /// <summary>
    /// Skipped while selecting, so a refresh does not rebuild the rows under the user's ticks.
    /// </summary>
    public void RefreshAfterAway()
    {
        if (IsSelecting)
        {
            return;
        }
        Services.Api.ForgetSession();
        Refresh();
    }

    /// <summary>
    /// Refresh always runs. The toast shows now only if this screen is on top; otherwise Appeared
    /// shows it later.
    /// </summary>
    public void FormReturned(NativeFlash flash)
    {
        _pendingFlash = flash;
        Refresh();
        if (IsTop)
        {
            ShowPendingFlash();
        }
    }

    public abstract bool Shows(Uri url);
    public abstract void SelectAll();
    public abstract void NotesMoved(IReadOnlyCollection<long> noteIds);

    public void MarkNote(Uri? note)
    {
        // Marked keeps the note URL as returned by AutoOpenMark.Remove, and each row's mark is
        // then recomputed.
        Marked = note is null ? null : AutoOpenMark.Remove(note);
        ApplyMarks();
    }

    public void StepNote(int delta)
    {
        if (IsSelecting)
        {
            return;
        }
        // Stepping uses one row per note path, so a note listed twice counts once. It starts from
        // the marked note, or else the pane's current URL. A null index means there is no row to
        // move to, and nothing changes.
        var rows = DistinctNoteRows();
        var at = RowStepping.Next(rows.Select(row => row.Note.Url).ToList(), Marked ?? Window.PaneState.Current, delta);
        if (at is not { } index)
        {
            return;
        }
        var row = rows[index];
        Marked = AutoOpenMark.Remove(row.Note.Url);
        ApplyMarks();
        // The list keeps focus only if it already had it, so stepping from the pane does not pull
        // focus away.
        Rows.Reveal(row, focus: Rows.HasFocus);
        OpenNote(row.Note);
    }

    public INoteActions? ActionsFor(Uri note)
    {
        var path = note.AbsolutePath;
        // Matches on path, taking the first row when a note appears in several rows.
        return Rows.NoteRows.FirstOrDefault(candidate => candidate.Note.Url.AbsolutePath == path) is { } row
            ? new NoteActions(this, row.Note) : null;
    }

    /// <summary>
    /// A repeat call returns at once. Loads are cancelled last so none finish into a screen that is
    /// gone.
    /// </summary>
    public virtual void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        Services.Theme.Changed -= _themeChanged;
        Services.Api.FoldersOrganized -= _foldersOrganized;
        Window.Closed -= _windowClosed;
        CancelLoads();
    }

    /// <summary>
    /// A late answer may land after Dispose, or after the window is gone, so a
    /// load checks this before it touches anything it is about to show.
    /// </summary>
    protected bool IsDisposed => _disposed || Window.IsClosed;

    protected abstract void Refresh();
    protected abstract void CancelLoads();
    protected abstract void Render(bool rebuildHeader = false);
    protected virtual void NearEnd() {}
    protected virtual bool SelectingAll => false;
    protected virtual bool OffersSelectAll => true;

    /// <summary>
    /// Whether moved notes leave this list.
    /// </summary>
    protected virtual bool MovedNotesLeave => Route.IsOnePlace;
    protected virtual void RemoveRows(IReadOnlyCollection<long> ids) {}
    protected virtual void NoteOpening(NativeNote note) {}

    /// <summary>
    /// Whether the selected notes may all be filed, and which team the bulk
    /// write goes to. A screen whose rows can belong to more than one team
    /// overrides this to report which.
    /// </summary>
    protected virtual (bool Ready, long? Team) TeamOf(IReadOnlyList<NativeNote> notes)
    {
        // By default the notes are ready when every note is Filable, and a null team lets
        // single-note calls be used. An empty list counts as ready here, but every caller stops on
        // zero notes first.
        return (notes.All(note => note.Filable), null);
    }

    public virtual bool CanFile(NativeNote note)
    {
        // A token is needed because FileAsync does nothing without one.
        return note.Filable && CsrfToken.Length > 0;
    }

    /// <summary>
    /// Takes a note out of the selection; a screen that keeps its selection
    /// elsewhere overrides this.
    /// </summary>
    protected virtual void Untick(long id)
    {
        Selection.Remove(id);
    }

    protected virtual void EndSelection()
    {
        Selection.End();
    }

    protected abstract string CsrfToken { get; }
    protected abstract NoteSelection Selection { get; }

    public void OpenNote(NativeNote note)
    {
        NoteOpening(note);
        Window.Navigator.Route(note.Url, VisitSource.Click);
    }

    protected void ListLoaded(Uri? newestNote)
    {
        // The pane state learns which note is newest, and marks are reapplied because the rows
        // were just rebuilt.
        Window.PaneState.ListLoaded(this, newestNote);
        ApplyMarks();
    }

    protected void ApplyMarks()
    {
        var path = Marked?.AbsolutePath;
        foreach (var row in Rows.NoteRows)
        {
            // A null Marked clears every row's mark.
            row.SetMarked(path is not null && row.Note.Url.AbsolutePath == path);
        }
    }

    protected void RaiseChanged()
    {
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private List<INoteRow> DistinctNoteRows()
    {
        // HashSet.Add is false for a path already seen, so the first row per path is kept in
        // order; rows with paths /a, /b, /a give the first two.
        var seen = new HashSet<string>();
        return Rows.NoteRows.Where(row => seen.Add(row.Note.Url.AbsolutePath)).ToList();
    }

    private void RowInvoked(INoteRow row)
    {
        if (IsSelecting)
        {
            Toggle(row.Note);
        }
        else
        {
            OpenNote(row.Note);
        }
    }

    private void KeyPressed(KeyRoutedEventArgs args)
    {
        switch (args.Key)
        {
            // Up and Down step notes only while the pane shows and nothing is being selected.
            // Otherwise the key stays unhandled and the list handles it itself.
            case VirtualKey.Up or VirtualKey.Down when Window.PaneState.ShowsPane && !IsSelecting:
                StepNote(args.Key == VirtualKey.Down ? 1 : -1);
                args.Handled = true;
                break;
            // Ctrl+A selects all, but Ctrl+Shift+A does not.
            case VirtualKey.A when ListParts.CtrlDown() && !ListParts.ShiftDown() && OffersSelectAll:
                SelectAll();
                args.Handled = true;
                break;
            case VirtualKey.Escape when IsSelecting:
                StopSelecting();
                args.Handled = true;
                break;
        }
    }

    private IReadOnlyList<NativeNote>? DragNotesFor(INoteRow row)
    {
        // Dragging a ticked row drags the whole selection, or nothing if the selection is empty.
        // An unticked row drags alone, even while selecting.
        if (IsSelecting && Selection.Contains(row.Note.Id))
        {
            var selected = Selection.Notes;
            return selected.Count > 0 ? selected : null;
        }
        return new[] { row.Note };
    }

    protected bool IsSelecting => Selection.IsActive;

    public void StartSelecting(NativeNote? note = null)
    {
        // Begin runs only when no selection is active, so a second call keeps existing ticks and
        // just adds the note.
        if (!IsSelecting)
        {
            Selection.Begin();
        }
        if (note is not null)
        {
            Selection.Add(note);
        }
        ShowBar();
        UpdateTicks();
    }

    public void StopSelecting()
    {
        // Nothing to do when there is no selection and no bar.
        if (!IsSelecting && _bar is null)
        {
            return;
        }
        EndSelection();
        var leaveFocus = false;
        if (_bar is not null)
        {
            // Whether focus is inside the bar is checked before the bar is removed. Afterwards it
            // could not be seen, and focus is moved back to the list so the keyboard is not left
            // nowhere.
            leaveFocus = Window.XamlRoot is not null && FocusManager.GetFocusedElement(Window.XamlRoot) is DependencyObject focused && Ui.IsWithin(focused, _bar.View);
            _listArea.Children.Remove(_bar.View);
            _bar = null;
        }
        // Bottom padding returns to the list's normal clearance once the bar is gone.
        Rows.List.Padding = new Thickness(0, 0, 0, RowListView.BottomClearance);
        UpdateTicks();
        if (leaveFocus)
        {
            Rows.FocusSomewhere(null);
        }
    }

    protected void Toggle(NativeNote note)
    {
        if (Selection.Contains(note.Id))
        {
            // Untick is virtual so a screen that keeps its selection elsewhere can remove the note
            // there.
            Untick(note.Id);
        }
        else
        {
            Selection.Add(note);
        }
        UpdateTicks();
    }

    protected void UpdateTicks()
    {
        var selecting = IsSelecting;
        foreach (var row in Rows.NoteRows)
        {
            var on = Selection.Contains(row.Note.Id);
            // Each row learns whether selecting is on, whether it is ticked, and whether it may be
            // ticked. Ticked rows stay tickable so they can be unticked.
            row.SetTicking(selecting, on, on || Selection.CanSelect(row.Note));
        }
        _bar?.Update(Selection.Count, SelectingAll);
        if (_selectButton is not null)
        {
            _selectButton.Content = selecting ? "Done" : "Select";
        }
    }

    private void ShowBar()
    {
        // The bar is replaced rather than reused, so a theme change rebuilds it with the new
        // brushes.
        if (_bar is not null)
        {
            _listArea.Children.Remove(_bar.View);
        }
        // The actions read Selection.Notes when clicked, not when the bar is built. The select-all
        // action is offered only when OffersSelectAll is true.
        _bar = new SelectionBar(
            Brushes,
            () => _ = MoveNotesAsync(Selection.Notes),
            () => _ = ArchiveNotesAsync(Selection.Notes),
            () => _ = DeleteNotesAsync(Selection.Notes),
            StopSelecting,
            OffersSelectAll ? SelectAll : null
        );
        _bar.View.KeyDown += (_, args) =>
        {
            if (args.Key == VirtualKey.Escape) { StopSelecting(); args.Handled = true; }
        };
        _listArea.Children.Add(_bar.View);
        // The extra 90 of bottom padding lets the last rows scroll clear of the bar.
        Rows.List.Padding = new Thickness(0, 0, 0, 90);
        _bar.Update(Selection.Count, SelectingAll);
    }

    /// <summary>
    /// A button that begins or ends selecting, or null when none of the notes
    /// can be filed.
    /// </summary>
    protected Button? SelectButton(IEnumerable<NativeNote> notes)
    {
        // Cleared first so a header without a button leaves no stale one to relabel.
        _selectButton = null;
        if (!notes.Any(CanFile))
        {
            return null;
        }
        var button = new Button
        {
            Content = IsSelecting ? "Done" : "Select",
            Padding = new Thickness(12, 4, 12, 5),
            VerticalAlignment = VerticalAlignment.Center,
        };
        button.Click += (_, _) =>
        {
            if (IsSelecting)
            {
                StopSelecting();
            }
            else
            {
                StartSelecting();
            }
        };
        _selectButton = button;
        return button;
    }

    /// <summary>
    /// Files the given notes into the Archive, offering Undo. The toolbar and
    /// the right-click menu are the two ways to reach it, so they cannot
    /// disagree about what it does.
    /// </summary>
    public async Task ArchiveNotesAsync(IReadOnlyList<NativeNote> targets)
    {
        // Nothing is written for an empty list or when TeamOf says the notes are not ready.
        var (ready, team) = TeamOf(targets);
        if (targets.Count == 0 || !ready)
        {
            return;
        }
        var ids = targets.Select(note => note.Id).ToList();
        await FileAsync(
            targets,
            leaves: true,
            done: ListText.Filed("Archived", targets),
            write: async token =>
            {
                // One note with no team uses the single archive call and its inverse for Undo.
                // Otherwise the bulk write runs, and Undo covers only the ids the answer reports
                // as changed. No changed ids gives a null undo, which FileAsync reports as nothing
                // changed.
                if (ids.Count == 1 && team is null)
                {
                    await Services.Api.ArchiveAsync(ids[0], token);
                    return () => Services.Api.UnarchiveAsync(ids[0], token);
                }
                var answer = await Services.Api.BulkAsync(BulkAction.Archive, ids, token, team);
                var changed = UndoRule.ChangedIds(answer, ids);
                return changed.Count == 0 ? null : (() => Services.Api.BulkAsync(BulkAction.Unarchive, changed.ToList(), token, team));
            }
        );
    }

    /// <summary>
    /// Moves the given notes to the trash, offering Undo: one note goes through
    /// the single delete, several through the bulk write.
    /// </summary>
    public async Task DeleteNotesAsync(IReadOnlyList<NativeNote> targets)
    {
        var (ready, team) = TeamOf(targets);
        if (targets.Count == 0 || !ready)
        {
            return;
        }
        var ids = targets.Select(note => note.Id).ToList();
        await FileAsync(
            targets,
            leaves: true,
            done: ListText.Filed("Deleted", targets),
            write: async token =>
            {
                // Same shape as archiving: single delete with restore, or bulk destroy whose Undo
                // restores only the changed ids.
                if (ids.Count == 1 && team is null)
                {
                    await Services.Api.DeleteAsync(ids[0], token);
                    return () => Services.Api.RestoreAsync(ids[0], token);
                }
                var answer = await Services.Api.BulkAsync(BulkAction.Destroy, ids, token, team);
                var changed = UndoRule.ChangedIds(answer, ids);
                return changed.Count == 0 ? null : (() => Services.Api.BulkAsync(BulkAction.Restore, changed.ToList(), token, team));
            }
        );
    }

    /// <summary>
    /// Moves the given notes to the folder the picker chooses, offering Undo.
    /// A note already in the chosen folder is left alone, since filing it
    /// again changes nothing.
    /// </summary>
    public async Task MoveNotesAsync(IReadOnlyList<NativeNote> targets)
    {
        var (ready, team) = TeamOf(targets);
        if (targets.Count == 0 || !ready)
        {
            return;
        }
        // A null choice from the picker ends the move without writing.
        var choice = await Services.MovePicker.PickAsync(Window, targets, team);
        if (choice is null)
        {
            return;
        }
        // With three notes, one already in the chosen folder, two ids are written and the toast
        // counts two.
        var notes = targets.Where(note => note.ContainerId != choice.FolderId).ToList();
        if (notes.Count == 0)
        {
            return;
        }
        var ids = notes.Select(note => note.Id).ToList();
        // The write fills this in from the answer, and FileAsync reads it afterwards through the
        // getter, since it is unknown until the answer arrives.
        IReadOnlyList<NativeReferrer> referrers = Array.Empty<NativeReferrer>();

        await FileAsync(notes, MovedNotesLeave, ListText.Moved(notes.Count, choice.Title), async token =>
        {
            var answer = await Services.Api.BulkAsync(BulkAction.Move(choice.FolderId), ids, token, team);
            referrers = answer.Referrers;
            var changed = UndoRule.ChangedIds(answer, ids);
            // Each note's previous folder is taken from the answer, so Undo returns each one to
            // its own folder.
            var previous = UndoRule.PreviousFolders(answer, ids);
            return changed.Count == 0 ? null : (() => Services.Api.BulkAsync(BulkAction.RevertMove(previous), changed.ToList(), token, team));
        }, () => referrers);
    }

    /// <summary>
    /// Runs one filing write: it checks the token, stops loads and selection, optionally drops the
    /// rows, then awaits the write's undo. Success refreshes and shows a toast with Undo and
    /// optional Review; failure alerts and refreshes.
    /// </summary>
    private async Task FileAsync(
        IReadOnlyList<NativeNote> targets,
        bool leaves,
        string done,
        Func<string, Task<Func<Task>?>> write,
        Func<IReadOnlyList<NativeReferrer>>? referrers = null
    )
    {
        // The token is read once and used for both the write and any later Undo.
        var token = CsrfToken;
        if (token.Length == 0)
        {
            return;
        }
        // Loads are cancelled first so a late answer cannot bring back rows that are about to be
        // removed. Rows that leave are dropped before the write, so the list responds at once.
        CancelLoads();
        StopSelecting();
        if (leaves)
        {
            RemoveRows(targets.Select(note => note.Id).ToList());
        }
        try
        {
            var undo = await write(token);
            {
                if (leaves)
                {
                    // The pane hears which notes left, by URL.
                    Window.PaneState.NotesLeft(targets.Select(note => note.Url).ToList());
                }
                Refresh();
                if (undo is null)
                {
                    Window.Toasts.Show("Nothing changed: those notes were already filed.", ToastKind.Info);
                    return;
                }
                // Referrers are read only after the write, which is when the move's answer has set
                // them.
                var held = referrers?.Invoke() ?? Array.Empty<NativeReferrer>();
                Window.Toasts.Show(
                    ListText.WithReferrers(done, held.Count),
                    ToastKind.Info,
                    new ToastAction("Undo", async () =>
                    {
                        // Undo also cancels loads first, alerts if the reversal fails, and
                        // refreshes either way.
                        CancelLoads();
                        try
                        {
                            await undo();
                        }
                        catch (Exception error)
                        {
                            await WriteFailedAsync(error);
                        }
                        Refresh();
                    }),
                    held.Count == 0 ? null : new ToastAction("Review", () => ReferrersDialog.ShowAsync(Window, Brushes, held))
                );
            }
        }
        catch (Exception error)
        {
            // On failure the list is refreshed so rows removed early come back if they are still
            // there.
            await WriteFailedAsync(error);
            Refresh();
        }
    }

    protected Task WriteFailedAsync(Exception error)
    {
        return Ui.AlertAsync(Window, WriteMessage(error));
    }

    /// <summary>
    /// What to say about a write that failed: the server's own message for a
    /// 403 or 422 that carries one, the usual write message otherwise.
    /// </summary>
    public static string WriteMessage(Exception error)
    {
        // A 422 with a non-empty server message shows that message. A 403 with an empty message,
        // or a 500, falls back to Failures.WriteMessage.
        return error is NativeApiException { Status: 403 or 422, ServerMessage: { Length: > 0 } server }
            ? server
            : Failures.WriteMessage(error);
    }

    /// <summary>Puts an element into the screen's top area, above the list.</summary>
    protected void SetTop(FrameworkElement top)
    {
        // Each call adds another child to row 0.
        Grid.SetRow(top, 0);
        _root.Children.Add(top);
    }

    protected void ShowFailureToast(string message)
    {
        Window.Toasts.Show(message, ToastKind.Info);
    }

    private void ShowPendingFlash()
    {
        if (_pendingFlash is not { } flash)
        {
            return;
        }
        // Cleared before showing, so each flash appears once.
        _pendingFlash = null;
        Window.Toasts.Show(flash.Message, flash.IsAlert ? ToastKind.Alert : ToastKind.Info);
    }

    private void Resized()
    {
        var beside = BesidePane;
        // Only a change in whether the pane sits beside the list re-renders, not every resize.
        if (beside == _wasBesidePane)
        {
            return;
        }
        _wasBesidePane = beside;
        Render(rebuildHeader: true);
    }

    protected StackPanel HeaderStack()
    {
        return new StackPanel
        {
            Spacing = 6,
            Padding = new Thickness(20, 14, 20, 6),
            MaxWidth = 760,
        };
    }

    /// <summary>
    /// A page title with buttons beside it. The title gives the row a height
    /// the buttons do not have, so they are centred against it rather than
    /// against the top.
    /// </summary>
    protected Grid TitleRow(string? title, params FrameworkElement?[] buttons)
    {
        // Column 0 stretches for the title. Each non-null button gets its own auto column in
        // order, and null entries are skipped without leaving a gap.
        var grid = new Grid { ColumnSpacing = 8 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        if (title is not null)
        {
            grid.Children.Add(ListParts.PageTitle(Brushes, title));
        }
        var column = 1;
        foreach (var button in buttons)
        {
            if (button is null)
            {
                continue;
            }
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            button.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(button, column++);
            grid.Children.Add(button);
        }
        return grid;
    }

    protected TextBlock Line(string text, bool first)
    {
        // The first line is 14 point and later lines are 13, all in the muted colour.
        return Ui.Text(text, new TextStyle(first ? 14 : 13, FontWeights.Normal), Brushes[PaletteColor.Muted]);
    }
}

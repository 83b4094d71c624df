/*
 * Builds the actions behind one note's menu and hands each to the screen it was made with, which
 * owns opening, filing, selection and the window, clipboard and share services. Select, move,
 * archive and delete all depend on the screen's CanFile answer for this note, both when called
 * directly and when Fill builds the menu. A note that cannot be filed therefore offers only the
 * open, copy-link and share items.
 */
using Ralviria.App.Contracts;
using Ralviria.Core.Json;
using Ralviria.Core.Lists;
using Microsoft.UI.Xaml.Controls;

namespace Ralviria.App.Lists;

/// <summary>What a note's menu offers, and whether the list files it.</summary>
public sealed class NoteActions : INoteActions
{
    private readonly NoteScreenBase _screen;

    public NoteActions(NoteScreenBase screen, NativeNote note)
    {
        _screen = screen;
        Note = note;
    }

    public NativeNote Note { get; }

    /// <summary>
    /// The screen is asked again on every read, so the answer follows the screen's current state
    /// rather than its state when this object was built.
    /// </summary>
    public bool CanFile => _screen.CanFile(Note);

    public void Open() => _screen.OpenNote(Note);
    public void OpenInNewWindow() => _screen.Services.Windows.OpenNoteWindow(AutoOpenMark.Remove(Note.Url));
    /// <summary>
    /// When filing is not allowed these return an already completed task, so callers can await them
    /// the same way either way; the note reaches the screen as a one-item collection.
    /// </summary>
    public Task MoveAsync() => CanFile ? _screen.MoveNotesAsync([Note]) : Task.CompletedTask;
    public Task ArchiveAsync() => CanFile ? _screen.ArchiveNotesAsync([Note]) : Task.CompletedTask;
    public Task DeleteAsync() => CanFile ? _screen.DeleteNotesAsync([Note]) : Task.CompletedTask;

    // `Select` opens selection mode with this row ticked.
    public void Select()
    {
        if (CanFile)
        {
            _screen.StartSelecting(Note);
        }
    }

    public void CopyLink()
    {
        _screen.Services.Clipboard.SetText(Note.LinkUrl.AbsoluteUri);
        _screen.Window.Toasts.Show("Link copied.", ToastKind.Info, null, null);
    }

    public void Share() => _screen.Services.Share.ShareLink(Note.LinkUrl, Note.Title, _screen.Window);

    public void Fill(MenuFlyout menu, ListBrushes brushes)
    {
        menu.Items.Add(ListParts.MenuItem("Open", "\uE8A5", Open));
        menu.Items.Add(ListParts.MenuItem("Open in New Window", "\uE8A7", OpenInNewWindow));

        if (CanFile)
        {
            menu.Items.Add(new MenuFlyoutSeparator());
            menu.Items.Add(ListParts.MenuItem("Select", "\uE73E", Select));
            menu.Items.Add(ListParts.MenuItem("Move…", "\uE8B7", () => _ = MoveAsync()));
            menu.Items.Add(ListParts.MenuItem("Archive", "\uE7B8", () => _ = ArchiveAsync()));
            menu.Items.Add(ListParts.MenuItem("Delete", "\uE74D", () => _ = DeleteAsync(), true, brushes));
        }

        menu.Items.Add(new MenuFlyoutSeparator());
        menu.Items.Add(ListParts.MenuItem("Copy link", "\uE71B", CopyLink));
        menu.Items.Add(ListParts.MenuItem("Share…", "\uE72D", Share));
    }
}

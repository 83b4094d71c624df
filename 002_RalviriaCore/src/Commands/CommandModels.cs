namespace Ralviria.Core.Commands;

/// <summary>One command's registry entry: its title, the chords that fire it, and who owns it.</summary>
/// <param name="Chords">Every chord that fires the command, primary first.</param>
public sealed record CommandSpec(AppCommand Command, string Title, IReadOnlyList<KeyChord> Chords,
    CommandOwner Owner = CommandOwner.App)
{
    /// <summary>The first chord, or null when the command has none.</summary>
    public KeyChord? PrimaryChord => Chords.Count > 0 ? Chords[0] : null;

    /// <summary>Whether keyboard focus in an editable field keeps the chord's editor job.</summary>
    public bool KeptByFocusedEditor { get; init; }
}

/// <summary>One key binding of a scene.</summary>
public sealed record PageKey(int VirtualKey, bool Ctrl, bool Shift, bool Alt, AppCommand Command,
    bool KeptByFocusedEditor);

/// <summary>One line of a titlebar menu: a command when set, a separator when null.</summary>
/// <param name="ShownChord">The chord shown for this entry, when it is not the command's primary chord.</param>
/// <param name="TitleOverride">A title shown instead of the command's own.</param>
public sealed record MenuEntry(AppCommand? Command, KeyChord? ShownChord = null,
    string? TitleOverride = null)
{
    /// <summary>
    /// Only a null command makes a separator; the shown chord and title override play no part, so
    /// an entry with a null command is a separator even when they are set.
    /// </summary>
    public bool IsSeparator => Command is null;
    /// <summary>
    /// One shared instance serves every separator; because records compare by value, any entry
    /// built with a null command also equals it, so either check finds separators.
    /// </summary>
    public static MenuEntry Separator { get; } = new(null, null, null);
}

/// <summary>A titlebar dropdown: its heading and its entries in order.</summary>
public sealed record MenuSpec(string Title, IReadOnlyList<MenuEntry> Entries);

/// <summary>Every command a menu item, shortcut or page key can run.</summary>
public enum AppCommand
{
    NewNote, NewFolder, NewWindow, SaveNote, CloseWindow, Exit,
    Undo, Redo, Cut, Copy, Paste, SelectAll,
    ToggleSidebar, Reload, Back, GoDashboard, GoInbox, GoSearch, GoSettings, Settings,
    NoteOpenInNewWindow, NoteMoveTo, NoteArchive, NoteMoveToRecycleBin, NoteCopyLink,
    ListPrevious, ListNext,
    Help, CheckForUpdates, About,

    // The App's names for the same commands. Sign Out has no command of its own: it opens
    // Settings like GoSettings. Older steps up the list like ListPrevious, Newer down.
    New = NewNote, NewContainer = NewFolder, Save = SaveNote, Close = CloseWindow, Quit = Exit,
    Sidebar = ToggleSidebar, Dashboard = GoDashboard, Inbox = GoInbox, Search = GoSearch,
    SignOut = GoSettings, OpenInNewWindow = NoteOpenInNewWindow, Move = NoteMoveTo,
    Archive = NoteArchive, Delete = NoteMoveToRecycleBin, CopyLink = NoteCopyLink,
    Older = ListPrevious, Newer = ListNext,
}

/// <summary>Who carries a command out: the app, the focused web page, or the list.</summary>
public enum CommandOwner { App, Web, List }

/// <summary>Modifier keys, with the values of WinUI's VirtualKeyModifiers.</summary>
[Flags]
public enum KeyModifiers { None = 0, Control = 1, Alt = 2, Shift = 4, Command = Control }

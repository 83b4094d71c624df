namespace Ralviria.Core.Commands;

/// <summary>
/// Central command registry. Keyboard shortcuts, menu items, and host-page key handling all
/// reference commands by identity rather than hardcoding keys at each site, so adding or
/// changing a command means editing exactly one spec instead of several parallel snippets.
/// </summary>
public static class Shortcuts
{
    /// <summary>
    /// Numeric virtual-key codes: 188 is the comma key, 37 Left, 116 F5, 112 F1 and 115 F4,
    /// matching the 38 and 40 used for Up and Down in the list commands.
    /// </summary>
    private static readonly KeyChord CtrlComma = new(KeyModifiers.Control, 188, ",");
    private static readonly KeyChord AltLeft = new(KeyModifiers.Alt, 37, "Left");
    private static readonly KeyChord F5 = new(KeyModifiers.None, 116, "F5");
    private static readonly KeyChord F1 = new(KeyModifiers.None, 112, "F1");
    private static readonly KeyChord AltF4 = new(KeyModifiers.Alt, 115, "F4");

    /// <summary>
    /// Every command the app knows about, defined once so every menu and key handler reads the
    /// same definition.
    /// </summary>
    public static IReadOnlyList<CommandSpec> All { get; } = new[]
    {
        // Owner.App — intercepted in the native layer, so these work even while the web view
        // doesn't own the keyboard.
        new CommandSpec(AppCommand.NewNote, "New Note", new[] { KeyChord.Ctrl('N'), KeyChord.Ctrl('3') }, CommandOwner.App),
        // ⌘⇧N — the same chord on macOS and Windows.
        new CommandSpec(AppCommand.NewFolder, "New Folder", new[] { KeyChord.CtrlShift('N') }, CommandOwner.App),
        new CommandSpec(AppCommand.NewWindow, "New Window", System.Array.Empty<KeyChord>(), CommandOwner.App),
        new CommandSpec(AppCommand.SaveNote, "Save Note", new[] { KeyChord.Ctrl('S') }, CommandOwner.Web),
        new CommandSpec(AppCommand.Settings, "Settings", new[] { CtrlComma }, CommandOwner.App),
        // Ctrl+W closes this window.
        new CommandSpec(AppCommand.CloseWindow, "Close Window", new[] { KeyChord.Ctrl('W') }, CommandOwner.App),
        new CommandSpec(AppCommand.Exit, "Exit", new[] { AltF4 }, CommandOwner.Web),
        new CommandSpec(AppCommand.Undo, "Undo", new[] { KeyChord.Ctrl('Z') }, CommandOwner.Web),
        // Ctrl+Y is the Windows-native redo and ⌘⇧Z the Apple one.
        new CommandSpec(AppCommand.Redo, "Redo", new[] { KeyChord.Ctrl('Y'), KeyChord.CtrlShift('Z') }, CommandOwner.Web),
        new CommandSpec(AppCommand.Cut, "Cut", new[] { KeyChord.Ctrl('X') }, CommandOwner.Web),
        new CommandSpec(AppCommand.Copy, "Copy", new[] { KeyChord.Ctrl('C') }, CommandOwner.Web),
        new CommandSpec(AppCommand.Paste, "Paste", new[] { KeyChord.Ctrl('V') }, CommandOwner.Web),
        new CommandSpec(AppCommand.SelectAll, "Select All", new[] { KeyChord.Ctrl('A') }, CommandOwner.Web),
        new CommandSpec(AppCommand.ToggleSidebar, "Show or Hide Sidebar", System.Array.Empty<KeyChord>(), CommandOwner.App),
        // Owner.App — PageKeys lists both chords.
        new CommandSpec(AppCommand.Reload, "Reload", new[] { KeyChord.Ctrl('R'), F5 }, CommandOwner.App),
        new CommandSpec(AppCommand.Back, "Back", new[] { AltLeft }, CommandOwner.App) { KeptByFocusedEditor = true },
        // Reach a top-level place from wherever focus is — including straight out of a note
        // editor — without clicking through a sidebar first.
        new CommandSpec(AppCommand.GoDashboard, "Dashboard", new[] { KeyChord.Ctrl('1') }, CommandOwner.App),
        new CommandSpec(AppCommand.GoInbox, "Inbox", new[] { KeyChord.Ctrl('2') }, CommandOwner.App),
        // Ctrl+K too — the long-standing search shortcut, kept alongside Ctrl+4.
        new CommandSpec(AppCommand.GoSearch, "Search", new[] { KeyChord.Ctrl('4'), KeyChord.Ctrl('K') }, CommandOwner.App),
        new CommandSpec(AppCommand.GoSettings, "Settings", new[] { KeyChord.Ctrl('5') }, CommandOwner.App),
        // Dispatched against whatever note is selected in the native list.
        new CommandSpec(AppCommand.NoteOpenInNewWindow, "Open in New Window", new[] { KeyChord.CtrlShift('O') }, CommandOwner.App),
        new CommandSpec(AppCommand.NoteMoveTo, "Move To…", new[] { KeyChord.CtrlShift('M') }, CommandOwner.App),
        new CommandSpec(AppCommand.NoteArchive, "Archive", new[] { KeyChord.CtrlShift('A') }, CommandOwner.App),
        // Ctrl+Shift+C, not Ctrl+C / ⌘C: the latter are plain copy inside a text field (see
        // KeptByFocusedEditor) and would either steal that or silently do nothing depending on
        // which view had focus.
        new CommandSpec(AppCommand.NoteCopyLink, "Copy Link", new[] { KeyChord.CtrlShift('C') }, CommandOwner.App),
        new CommandSpec(AppCommand.NoteMoveToRecycleBin, "Move to Recycle Bin", System.Array.Empty<KeyChord>(), CommandOwner.App),
        new CommandSpec(AppCommand.Help, "Ralviria Help", new[] { F1 }, CommandOwner.App),
        new CommandSpec(AppCommand.CheckForUpdates, "Check for Updates", System.Array.Empty<KeyChord>(), CommandOwner.App),
        new CommandSpec(AppCommand.About, "About Ralviria", System.Array.Empty<KeyChord>(), CommandOwner.App),
        // Owner.List — positional arrow keys, which each host intercepts itself.
        new CommandSpec(AppCommand.ListPrevious, "Previous Note", new[] { new KeyChord(KeyModifiers.None, 38, "Up") }, CommandOwner.List),
        new CommandSpec(AppCommand.ListNext, "Next Note", new[] { new KeyChord(KeyModifiers.None, 40, "Down") }, CommandOwner.List),
    };

    /// <summary>File/Edit/View/Note/Help, in the order every desktop host renders them.</summary>
    public static IReadOnlyList<MenuSpec> MenuBar { get; } = new[]
    {
        new MenuSpec("File", new[]
        {
            Item(AppCommand.NewNote), Item(AppCommand.NewFolder), Item(AppCommand.NewWindow),
            MenuEntry.Separator,
            Item(AppCommand.SaveNote),
            MenuEntry.Separator,
            Item(AppCommand.Settings),
            MenuEntry.Separator,
            Item(AppCommand.CloseWindow), Item(AppCommand.Exit),
        }),
        new MenuSpec("Edit", new[]
        {
            Item(AppCommand.Undo), Item(AppCommand.Redo),
            MenuEntry.Separator,
            Item(AppCommand.Cut), Item(AppCommand.Copy), Item(AppCommand.Paste),
            MenuEntry.Separator,
            Item(AppCommand.SelectAll),
        }),
        new MenuSpec("View", new[]
        {
            Item(AppCommand.ToggleSidebar),
            MenuEntry.Separator,
            Item(AppCommand.Reload), Item(AppCommand.Back),
            MenuEntry.Separator,
            Item(AppCommand.GoDashboard), Item(AppCommand.GoInbox),
            new MenuEntry(AppCommand.NewNote, KeyChord.Ctrl('3')),
            Item(AppCommand.GoSearch), Item(AppCommand.GoSettings),
        }),
        new MenuSpec("Note", new[]
        {
            Item(AppCommand.NoteOpenInNewWindow),
            MenuEntry.Separator,
            Item(AppCommand.NoteMoveTo), Item(AppCommand.NoteArchive), Item(AppCommand.NoteMoveToRecycleBin),
            MenuEntry.Separator,
            Item(AppCommand.NoteCopyLink),
        }),
        new MenuSpec("Help", new[]
        {
            Item(AppCommand.Help), Item(AppCommand.CheckForUpdates),
            MenuEntry.Separator,
            Item(AppCommand.About),
        }),
    };

    // Secondary chords (`CommandSpec.Chords`) are listed here too, not only the first one in
    // `PrimaryChord`, so a host resolving a keydown finds whichever chord the event matched.
    public static IReadOnlyList<(KeyChord Chord, AppCommand Command)> Accelerators { get; } = (
        from spec in All
        where spec.Owner == CommandOwner.App
        from chord in spec.Chords
        select (chord, spec.Command)
    ).ToList();

    /// <summary>Every chord of the App-owned commands, normalised to <see cref="KeyChord"/>'s
    /// own modifier vocabulary so a caller resolving a live keydown against this needs nothing
    /// else in hand.</summary>
    public static IReadOnlyList<PageKey> PageKeys { get; } = (
        from spec in All
        where spec.Owner == CommandOwner.App
        from chord in spec.Chords
        select new PageKey(chord.VirtualKey, chord.Modifiers.HasFlag(KeyModifiers.Control),
            chord.Modifiers.HasFlag(KeyModifiers.Shift), chord.Modifiers.HasFlag(KeyModifiers.Alt), spec.Command,
            spec.KeptByFocusedEditor)
    ).ToList();

    /// <summary>Every command whose chord must always reach a focused <c>input</c>/<c>textarea</c>
    /// rather than being dispatched.</summary>
    public static IReadOnlyList<AppCommand> KeptByFocusedEditor { get; } = (
        from spec in All where spec.KeptByFocusedEditor select spec.Command
    ).ToList();

    /// <summary>Throws if the command has no spec, so a new command added without a
    /// <c>CommandSpec</c> here fails loudly.</summary>
    public static CommandSpec Spec(AppCommand command) =>
        All.First(spec => spec.Command == command);

    /// <summary>A menu item's title and shown chord: the entry's own override if set, otherwise
    /// the spec's title and primary chord.</summary>
    public static string TitleOf(MenuEntry entry) => entry.TitleOverride ?? (
        entry.Command is { } command ? Spec(command).Title : "");

    /// <summary>
    /// The override wins even when it is set to null only through absence; an entry with neither a
    /// command nor a ShownChord shows no chord, and a command whose spec has no chords yields a
    /// null PrimaryChord.
    /// </summary>
    public static KeyChord? ChordOf(MenuEntry entry) => entry.ShownChord ?? (
        entry.Command is { } command ? Spec(command).PrimaryChord : null);

    /// <returns>The command bound to this chord, or null if it isn't an app-owned chord.</returns>
    public static AppCommand? CommandFor(KeyModifiers modifiers, int virtualKey) =>
        (from entry in Accelerators
         where entry.Chord.Modifiers == modifiers && entry.Chord.VirtualKey == virtualKey
         select (AppCommand?)entry.Command).FirstOrDefault();

    /// <returns>True for the note commands that act on a selected note in the native layer.</returns>
    public static bool NeedsPaneNote(AppCommand command) => command is
        AppCommand.NoteOpenInNewWindow or
        AppCommand.NoteMoveTo or
        AppCommand.NoteArchive or
        AppCommand.NoteMoveToRecycleBin or
        AppCommand.NoteCopyLink;

    /// <summary>
    /// Plain item with no overrides, so title and chord come from the command's spec through
    /// TitleOf and ChordOf.
    /// </summary>
    private static MenuEntry Item(AppCommand command) => new(command);
}

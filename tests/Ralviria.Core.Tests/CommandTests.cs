/*
 * Checks the keyboard and menu tables: a modifier set and virtual key resolve to one app command
 * or none, chords the page or list owns resolve to none, menus come in fixed order with titled
 * entries, and the page-side key list mirrors every accelerator. Keys are given as numbers or as a
 * letter's char.
 */
using Ralviria.Core.Commands;

namespace Ralviria.Core.Tests;

public class CommandTests
{
    [Fact]
    public void A_chord_resolves_to_its_command()
    {
        // A letter passed as a char works because its value is the same as its virtual-key code.
        Assert.Equal(AppCommand.NewFolder, Shortcuts.CommandFor(KeyModifiers.Control | KeyModifiers.Shift, 'N'));
        Assert.Equal(AppCommand.Settings, Shortcuts.CommandFor(KeyModifiers.Control, 188));
        // A secondary chord finds its command as well as the primary one.
        Assert.Equal(AppCommand.Reload, Shortcuts.CommandFor(KeyModifiers.None, 116));
    }

    [Fact]
    public void Chords_the_page_or_the_list_owns_are_no_app_command()
    {
        Assert.Null(Shortcuts.CommandFor(KeyModifiers.Control, 'S'));
        Assert.Null(Shortcuts.CommandFor(KeyModifiers.None, 40));
        // Shift+N differs from Ctrl+Shift+N only by Control, so modifiers must match exactly.
        Assert.Null(Shortcuts.CommandFor(KeyModifiers.Shift, 'N'));
    }

    [Fact]
    public void No_two_app_commands_share_a_chord()
    {
        var chords = Shortcuts.Accelerators.Select(entry => (entry.Chord.Modifiers, entry.Chord.VirtualKey)).ToList();

        // Any two entries with the same modifiers and key would shrink the distinct count.
        Assert.Equal(chords.Count, chords.Distinct().Count());
    }

    [Fact]
    public void Every_menu_entry_has_a_title_and_the_menus_come_in_order()
    {
        Assert.Equal(["File", "Edit", "View", "Note", "Help"], Shortcuts.MenuBar.Select(menu => menu.Title));
        // Separators are left out because they carry no title.
        var entries = Shortcuts.MenuBar.SelectMany(menu => menu.Entries).Where(entry => !entry.IsSeparator).ToList();

        Assert.All(entries, entry => Assert.False(string.IsNullOrWhiteSpace(Shortcuts.TitleOf(entry))));
    }

    [Fact]
    public void A_menu_entry_shows_its_own_chord_or_the_command_primary_one()
    {
        var view = Shortcuts.MenuBar.Single(menu => menu.Title == "View").Entries;
        var file = Shortcuts.MenuBar.Single(menu => menu.Title == "File").Entries;

        // New Note shows Ctrl+3 in View but Ctrl+N in File, so an entry's own chord overrides the
        // command's primary one.
        Assert.Equal("Ctrl+3", Shortcuts.ChordOf(view.Single(entry => entry.Command == AppCommand.NewNote))?.Display);
        Assert.Equal("Ctrl+N", Shortcuts.ChordOf(file.Single(entry => entry.Command == AppCommand.NewNote))?.Display);
        Assert.Equal("Ctrl+Shift+N", Shortcuts.ChordOf(file.Single(entry => entry.Command == AppCommand.NewFolder))?.Display);
        // New Window has no chord at all, and a separator has none either.
        Assert.Null(Shortcuts.ChordOf(file.Single(entry => entry.Command == AppCommand.NewWindow)));
        Assert.Null(Shortcuts.ChordOf(MenuEntry.Separator));
    }

    [Fact]
    public void Page_keys_carry_every_app_chord_and_keep_back_for_a_focused_editor()
    {
        var back = Shortcuts.PageKeys.Single(key => key.Command == AppCommand.Back);

        // Back is Alt with key 37 and is the only command a focused editor keeps.
        Assert.Equal((37, false, false, true, true), (back.VirtualKey, back.Ctrl, back.Shift, back.Alt, back.KeptByFocusedEditor));
        // One page key per accelerator; Reload's bare key is among them while Copy and list
        // navigation are not.
        Assert.Equal(Shortcuts.Accelerators.Count, Shortcuts.PageKeys.Count);
        Assert.Contains(Shortcuts.PageKeys, key => key is { VirtualKey: 116, Ctrl: false, Command: AppCommand.Reload });
        Assert.DoesNotContain(Shortcuts.PageKeys, key => key.Command is AppCommand.Copy or AppCommand.ListNext);
        Assert.Equal([AppCommand.Back], Shortcuts.KeptByFocusedEditor);
    }
}

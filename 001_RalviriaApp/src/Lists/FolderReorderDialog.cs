/*
 * Shows a modal dialog in which the user reorders a list of folders, by dragging or with Alt+Up
 * and Alt+Down, and returns the folder Ids in their new order. PickOrderAsync builds one list item
 * per folder, keeps the folder Id in the item's Tag, and after Save reads the Tags back in list
 * order. ReorderAsync calls PickOrderAsync and sends any changed order to the API, passing the
 * parent, team and CSRF token along. Save errors are shown in an alert instead of being thrown.
 */
using Ralviria.App.Contracts;
using Ralviria.App.Theme;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;

namespace Ralviria.App.Lists;

/// <summary>
///     Reordering folders by dragging them: a list with reorder grips, and Alt+Up/Alt+Down for
///     the keyboard. Confirmation applies the drop; cancelling touches nothing.
/// </summary>
public static class FolderReorderDialog
{
    /// <summary>Asks the user for a new folder order; null if cancelled or nothing moved.</summary>
    public static async Task<IReadOnlyList<long>?> PickOrderAsync(IAppWindow window, string title,
        IReadOnlyList<(long Id, string Name, string Icon)> folders)
    {
        // With no XamlRoot the dialog cannot be shown, and with fewer than two folders there is no
        // order to change.
        if (window.XamlRoot is null || folders.Count < 2)
            return null;
        var brushes = ListBrushes.For(window.Services.Theme.Current);
        var list = new ListView
        {
            SelectionMode = ListViewSelectionMode.Single,
            CanReorderItems = true,
            CanDragItems = true,
            AllowDrop = true,
            ItemContainerTransitions = new TransitionCollection(),
            MinWidth = 340,
            MaxHeight = 440
        };
        AutomationProperties.SetName(list, "Folders, in order");
        foreach (var folder in folders)
        {
            var row = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                Padding = new Thickness(0, 6, 0, 6)
            };
            row.Children.Add(Ui.Glyph("\uE76F", 14, brushes[PaletteColor.Muted]));
            row.Children.Add(folder.Icon is { Length: > 0 }
                ? new TextBlock { Text = folder.Icon }
                : Ui.Glyph("\uE8B7", 14, brushes[PaletteColor.Accent]));
            row.Children.Add(new TextBlock { Text = folder.Name, VerticalAlignment = VerticalAlignment.Center });
            var item = new ListViewItem { Content = row, Tag = folder.Id };
            AutomationProperties.SetName(item, folder.Name);
            list.Items.Add(item);
        }

        // Alt+Arrow moves the selected folder one place up or down.
        list.PreviewKeyDown += (_, args) =>
        {
            // Menu is the Alt key, so plain arrows go on to the list's normal handling and only
            // Alt+Arrow moves an item.
            if ((Microsoft.UI.Input.InputKeyboardSource.GetKeyStateForCurrentThread(
                    Windows.System.VirtualKey.Menu) &
                 Windows.UI.Core.CoreVirtualKeyStates.Down) == 0 ||
                list.SelectedItem is not ListViewItem selected)
                return;
            var index = list.Items.IndexOf(selected);
            // Any other key gives -1, which the range check below rejects.
            var target = args.Key switch
            {
                Windows.System.VirtualKey.Up => index - 1,
                Windows.System.VirtualKey.Down => index + 1,
                _ => -1
            };
            // Moving past either end is ignored: with three items, Alt+Down on index 2 gives
            // target 3, which equals Count.
            if (target < 0 || target >= list.Items.Count)
                return;
            var content = selected.Content;
            var name = AutomationProperties.GetName(selected);
            list.Items.RemoveAt(index);
            // The row is detached from the old container first, because a XAML element can have
            // only one parent and is handed to the new item next.
            selected.Content = null;
            var copy = new ListViewItem { Content = content, Tag = selected.Tag };
            AutomationProperties.SetName(copy, name);
            list.Items.Insert(target, copy);
            list.SelectedItem = copy;
            copy.Focus(FocusState.Keyboard);
            // Marking the key as handled keeps the list from acting on the same Alt+Arrow press
            // again.
            args.Handled = true;
        };

        var stack = new StackPanel { Spacing = 10 };
        stack.Children.Add(Ui.Text("Drag a folder to its place, or choose it and press Alt+Up or Alt+Down.",
            new TextStyle(12, FontWeights.Normal), brushes[PaletteColor.Muted]));
        stack.Children.Add(list);
        var dialog = new ContentDialog
        {
            XamlRoot = window.XamlRoot,
            RequestedTheme = window.Services.Theme.Current,
            Title = title,
            Content = stack,
            PrimaryButtonText = "Save",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary
        };
        // Cancel and any other way of closing the dialog count as no choice.
        if (await Ui.ShowAsync(dialog) != ContentDialogResult.Primary)
            return null;
        var picked = list.Items.OfType<ListViewItem>().Select(item => (long)item.Tag!).ToList();
        // An order identical to the input is reported as null, the same as a cancel.
        return picked.SequenceEqual(folders.Select(folder => folder.Id)) ? null : picked;
    }

    /// <summary>Picks a new order for <paramref name="window"/>'s folders and saves it; false when
    /// nothing was saved (cancelled or unchanged) or the save failed.</summary>
    public static async Task<bool> ReorderAsync(IAppWindow window, string title,
        IReadOnlyList<(long Id, string Name, string Icon)> folders, long? parentId, string csrfToken,
        long? teamId = null)
    {
        var picked = await PickOrderAsync(window, title, folders);
        // Null covers both a cancel and an unchanged order, so no request is sent in either case.
        if (picked is null)
            return false;
        try
        {
            await window.Services.Api.ReorderFoldersAsync(picked, parentId, csrfToken, teamId);
            return true;
        }
        catch (Exception exception)
        {
            // The exception is turned into a message for the user, and the method returns false.
            await Ui.AlertAsync(window, NoteScreenBase.WriteMessage(exception));
            return false;
        }
    }
}

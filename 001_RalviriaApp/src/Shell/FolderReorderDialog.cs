/*
 * Builds a modal dialog with a reorderable list of the given folders and Move Up and Move Down
 * buttons that shift the selected item by one place. Each list item carries its folder id in its
 * Tag. After Save, the ids are read back in on-screen order and compared with the order passed in.
 * Cancel, an unchanged order, or a failure to open the dialog all give null.
 */
using Ralviria.Core.Sidebar;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace Ralviria.App.Shell;

/// <summary>
/// A plain list the user drags into order, with paired move buttons for
/// those who can't drag.
/// </summary>
public static class FolderReorderDialog
{
    /// <returns>The folder ids in their new order, or null if cancelled or unchanged.</returns>
    public static async Task<IReadOnlyList<long>?> AskAsync(
        XamlRoot root,
        string heading,
        IReadOnlyList<SidebarRow> folders,
        ElementTheme theme)
    {
        // Drag reordering needs all three of CanReorderItems, CanDragItems and AllowDrop, and
        // single selection gives the move buttons exactly one item to act on.
        var list = new ListView
        {
            SelectionMode = ListViewSelectionMode.Single,
            CanReorderItems = true,
            CanDragItems = true,
            AllowDrop = true,
            MaxHeight = 360,
        };
        AutomationProperties.SetName(list, "Folders in their order");
        foreach (var folder in folders)
        {
            // The emoji is prefixed only when the row has one; otherwise the title is shown alone.
            var text = folder.Emoji is { } emoji ? emoji + "  " + folder.Title : folder.Title;
            // The Tag keeps the id with its item, so the final order can be read straight from the
            // items however they were dragged.
            var item = new ListViewItem { Content = text, Tag = folder.FolderId };
            // Screen readers hear just the title, without the emoji prefix.
            AutomationProperties.SetName(item, folder.Title);
            list.Items.Add(item);
        }
        if (list.Items.Count > 0)
        {
            // Preselecting the first folder lets the move buttons work at once; an empty list
            // keeps index -1, so they do nothing.
            list.SelectedIndex = 0;
        }

        Button MoveButton(string text, string glyph, int step)
        {
            var button = new Button
            {
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6,
                    Children =
                    {
                        new FontIcon { Glyph = glyph, FontSize = 12 },
                        new TextBlock { Text = text },
                    },
                },
            };
            AutomationProperties.SetName(button, text);
            button.Click += (_, _) =>
            {
                var from = list.SelectedIndex;
                var to = from + step;
                // With three items and the last one selected, Move Down gives to = 3, which is out
                // of range, so nothing moves; from < 0 means nothing is selected.
                if (from < 0 || to < 0 || to >= list.Items.Count)
                {
                    return;
                }
                var item = list.Items[from];
                // After removing the item, inserting it at from + step puts it exactly one place
                // up or down from where it was.
                list.Items.RemoveAt(from);
                list.Items.Insert(to, item);
                // Reselecting the moved item means repeated presses keep moving the same folder,
                // and focusing it keeps the keyboard on it.
                list.SelectedIndex = to;
                (item as ListViewItem)?.Focus(FocusState.Programmatic);
            };
            return button;
        }

        var panel = new StackPanel { Spacing = 12, MinWidth = 320 };
        panel.Children.Add(new TextBlock
        {
            Text = "Drag the folders into the order you want, or choose one and move it.",
            TextWrapping = TextWrapping.Wrap,
        });
        panel.Children.Add(list);
        panel.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children = { MoveButton("Move Up", "\uE70E", -1), MoveButton("Move Down", "\uE70D", 1) },
        });

        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = "Reorder " + heading,
            Content = panel,
            PrimaryButtonText = "Save",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
            RequestedTheme = theme,
        };

        try
        {
            // Any result other than Primary, including Cancel and Escape, counts as cancelled.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            {
                return null;
            }
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            // A second dialog is already up.
            return null;
        }

        var ordered = list.Items
            .OfType<ListViewItem>()
            .Select(item => (long)item.Tag)
            .ToList();
        // Every folder passed in must have a FolderId for this comparison.
        var original = folders.Select(folder => folder.FolderId!.Value).ToList();
        return ordered.SequenceEqual(original) ? null : ordered;
    }
}

using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using Ralviria.Core.Routing;

namespace Ralviria.App.Lists;

/// <summary>The New tag action of the tags index.</summary>
public sealed partial class TagsScreen
{
    /// <summary>
    /// Asks for a name, creates the tag with the last answer's CSRF token and opens it; a failed
    /// create is told in an alert. Cancelling or a blank name creates nothing.
    /// </summary>
    private async Task AskForNewTagAsync()
    {
        if (_window.XamlRoot == null || _response?.CsrfToken is not { Length: > 0 } token)
        {
            return;
        }
        var name = new TextBox { PlaceholderText = "Tag name" };
        var dialog = new ContentDialog
        {
            XamlRoot = _window.XamlRoot,
            RequestedTheme = _services.Theme.Current,
            Title = "New tag",
            Content = name,
            PrimaryButtonText = "Create",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
            IsPrimaryButtonEnabled = false,
        };
        name.TextChanged += (_, _) => dialog.IsPrimaryButtonEnabled = name.Text.Trim().Length > 0;
        if (await Ui.ShowAsync(dialog) != ContentDialogResult.Primary || name.Text.Trim() is not { Length: > 0 } chosen)
        {
            return;
        }

        try
        {
            var created = await _services.Api.CreateTagAsync(chosen, token);
            if (_disposed || _window.IsClosed)
            {
                return;
            }
            // The new tag opens on top; this index reloads when it appears again.
            _window.Navigator.Route(created.Url, VisitSource.ListSide);
        }
        catch (Exception failure)
        {
            if (!_disposed && !_window.IsClosed)
            {
                await Ui.AlertAsync(_window, NoteScreenBase.WriteMessage(failure), "The tag wasn't created");
            }
        }
    }
}

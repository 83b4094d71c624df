using System;
using System.Threading.Tasks;
using Ralviria.App.Web;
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
        if (_response?.CsrfToken is not { Length: > 0 } token
            || await Dialogs.PromptAsync(_window.XamlRoot, "Name the new tag.", "") is not { } text
            || text.Trim() is not { Length: > 0 } chosen)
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

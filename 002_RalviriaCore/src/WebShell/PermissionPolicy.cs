namespace Ralviria.Core.WebShell;

/// <summary>
/// The answer to a page's request to use a platform capability. The
/// WebView host resolves these as they arrive, without asking the person.
/// </summary>
public static class PermissionPolicy
{
    /// <summary>What a page's question gets as an answer.</summary>
    /// <remarks>
    /// The host translates <see cref="PermissionAnswer.Allow"/>,
    /// <see cref="PermissionAnswer.Deny"/> and <see cref="PermissionAnswer.DefaultBrowserBehavior"/>
    /// to WebView2's own values.
    /// </remarks>
    public static PermissionAnswer For(string kind, bool ownOrigin) => kind switch {
        // Reading the clipboard is granted to the Ralviria page's own origin
        // and turned down for everything else.
        "ClipboardRead" => ownOrigin ? PermissionAnswer.Allow : PermissionAnswer.Deny,

        // Letting the container download copies of the notebook is the point
        // of having a copy-out at all — the person offered it from Settings.
        "MultipleAutomaticDownloads" => ownOrigin
            ? PermissionAnswer.Allow
            : PermissionAnswer.Deny,

        // Autoplay is always granted.
        "Autoplay" => PermissionAnswer.Allow,

        // The file read/write question WebView2 can surface for an offline
        // copy being saved there — left to the browser's own
        // ordinary flow.
        "FileReadWrite" => ownOrigin
            ? PermissionAnswer.DefaultBrowserBehavior
            : PermissionAnswer.Deny,

        _ => PermissionAnswer.Deny,
    };
}

/// <summary>A permission answer, one for each of WebView2's permission states.</summary>
public enum PermissionAnswer { Allow, Deny, DefaultBrowserBehavior }

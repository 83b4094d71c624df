namespace Ralviria.Core.Bridge;

/// <summary>
/// Names of the bridge components this Core registers a handler for, and of those it
/// deliberately does not — see <see cref="NotRegistered"/>, which is as much a part of this
/// record's job as <see cref="Registered"/>.
/// </summary>
public static class BridgeComponents
{
    /// <summary>
    /// These strings are the wire names a page sends in a message's component field; changing one
    /// breaks pages that already send it.
    /// </summary>
    public const string NavButton = "nav-button";
    public const string FormSubmit = "form-submit";
    public const string Clipboard = "clipboard";
    public const string ShareSheet = "share-sheet";
    public const string LinkPreview = "link-preview";
    public const string ChatJump = "chat-jump";
    public const string Auth = "auth";
    public const string TabBadge = "tab-badge";

    /// <summary>
    /// Linear search over a short list; the match is case-sensitive and exact, so "Nav-Button" is
    /// not registered.
    /// </summary>
    public static bool IsRegistered(string component) => Registered.Contains(component);

    /// <summary>
    /// Every constant above must appear here for IsRegistered to accept it; a new component added
    /// only as a constant is reported as unregistered.
    /// </summary>
    public static IReadOnlyList<string> Registered { get; } = new[]
    {
        NavButton, FormSubmit, Clipboard, ShareSheet, LinkPreview, ChatJump, Auth, TabBadge,
    };

    /// <summary>
    /// Components this Core deliberately does not register a handler for, named once here
    /// rather than left as an absence that reads as an omission. Kept sorted so a new entry is
    /// a one-line diff.
    /// </summary>
    public static IReadOnlyList<string> NotRegistered { get; } = new[]
    {
        "app-store-billing", "play-billing", "review", "share-capture", "tab-bar-inset",
    };
}

using System.Text.Json.Nodes;

namespace Ralviria.Core.Bridge;

/// <summary>
/// A copy the web page can't perform for itself — `navigator.clipboard.writeText` refuses
/// off a gesture's own synchronous turn, and a `contenteditable` toolbar command especially
/// can't satisfy that. The native side does the write instead, so it doesn't depend on the web
/// layer doing something right.
/// </summary>
public sealed record ClipboardCopy(string Text)
{
    /// <summary>
    /// Null for anything but a clipboard copy event, leaving other components untouched.
    /// </summary>
    public static ClipboardCopy? From(BridgeMessage message)
    {
        // The event name "copy" is also the reply's event, so the page pairs the confirmation with
        // its request.
        if (message.Component != "clipboard" || message.Event != "copy") return null;
        // A missing text yields an empty string, so an empty copy is still answered rather than
        // ignored.
        return new ClipboardCopy(message.String("text") ?? "");
    }

    /// <summary>The answer: confirms the write happened, so the web side only ever reports success for real.</summary>
    public static string Copied(BridgeMessage copy) => copy.Reply("copy", null);
}

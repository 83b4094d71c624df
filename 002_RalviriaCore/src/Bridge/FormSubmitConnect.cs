using System.Text.Json.Nodes;

namespace Ralviria.Core.Bridge;

/// <summary>
/// A native save button for note editing, so a native user can commit an edit without reaching
/// into the web form. The adapter's announcement carries the button's user-facing title;
/// <see cref="FormSubmitConnect.Submit"/> is the only answer — the native side has no business
/// knowing which element on the page is "the" form, or which field is "the" body.
/// </summary>
public sealed record FormSubmitConnect(string Title)
{
    /// <summary>
    /// Null for any message that is not a form-submit connect, so it can be tried alongside the
    /// other parsers.
    /// </summary>
    public static FormSubmitConnect? From(BridgeMessage message)
    {
        // Literal component and event names; the component must match BridgeComponents.FormSubmit
        // to be routed here.
        if (message.Component != "form-submit" || message.Event != "connect") return null;
        // A missing or non-string title falls back to "Save".
        return new FormSubmitConnect(message.String("title") ?? "Save");
    }

    /// <summary>The answer: ask the page to submit its form, exactly as its own button would.</summary>
    public static string Submit(BridgeMessage connect) => connect.Reply("submit", null);
}

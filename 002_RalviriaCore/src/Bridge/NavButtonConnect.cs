using System.Text.Json;
using System.Text.Json.Nodes;

namespace Ralviria.Core.Bridge;

/// <summary>The page's menu items as handed to a native menu, in the page's order.</summary>
public sealed record NavButtonConnect(IReadOnlyList<NavButtonItem> Items)
{
    /// <summary>
    /// The reply to a pick reuses this event name, so the page matches the answer to its own
    /// connect message.
    /// </summary>
    public const string ConnectEvent = "connect";

    /// <summary>
    /// Returns null for any other component or event, so callers can try each parser in turn on the
    /// same message.
    /// </summary>
    public static NavButtonConnect? From(BridgeMessage message)
    {
        // Compares against the literal rather than BridgeComponents.NavButton, so renaming the
        // constant does not change what is accepted here.
        if (message.Component != "nav-button" || message.Event != ConnectEvent) return null;
        // A missing or non-array "items" still produces a connect with an empty list rather than
        // null.
        var items = new List<NavButtonItem>();
        if (message.Data.TryGetProperty("items", out var array) && array.ValueKind == JsonValueKind.Array)
        {
            // Counts only entries actually read, so skipped non-object elements do not take a
            // position: for [1, {…}, {…}] the objects get fallback indexes 0 and 1.
            int fallback = 0;
            foreach (var element in array.EnumerateArray())
            {
                // Non-object entries are dropped without advancing the fallback count.
                if (element.ValueKind != JsonValueKind.Object) continue;
                // The index is how the answer finds its callback: the page's own index, or
                // else this item's position among the entries read.
                int index = element.TryGetProperty("index", out var n) && n.TryGetInt32(out var i) ? i : fallback;
                // Only an absolute URL is kept; a relative or malformed string becomes null
                // instead of failing the whole message.
                Uri? url = element.TryGetProperty("url", out var u) && u.ValueKind == JsonValueKind.String &&
                    Uri.TryCreate(u.GetString(), UriKind.Absolute, out var parsed) ? parsed : null;
                // A missing title becomes an empty string; destructive is true only for a JSON
                // true, so "true" as a string or 1 counts as false.
                items.Add(new NavButtonItem(
                    Str(element, "title") ?? "", Str(element, "icon"),
                    element.TryGetProperty("destructive", out var d) && d.ValueKind == JsonValueKind.True, url, index));
                // Incremented after every read item, including ones that carried their own index,
                // so fallback is always the item's position in the list.
                fallback++;
            }
        }
        // Items keep the page's order even when their indexes are out of order or repeated.
        return new NavButtonConnect(items);
    }

    /// <summary>The answer: which entry was picked, by position in the array the page offered.</summary>
    public static string Select(BridgeMessage connect, int index) =>
        connect.Reply(ConnectEvent, new JsonObject { ["index"] = index });

    /// <summary>
    /// Non-string values such as numbers or null are treated as absent.
    /// </summary>
    private static string? Str(JsonElement element, string name) =>
        element.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
}

public sealed record NavButtonItem(string Title, string? Icon, bool Destructive, Uri? Url, int Index);

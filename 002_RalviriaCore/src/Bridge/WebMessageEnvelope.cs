using System.Text.Json;

namespace Ralviria.Core.Bridge;

/// <summary>
/// The wrapper around every web message the page posts. Its type is how a bridge message is told
/// apart from anything else the page sends.
/// </summary>
public sealed class WebMessageEnvelope
{
    public const string BridgeType = "bridge";

    private WebMessageEnvelope(string type, JsonElement body)
    {
        Type = type;
        Body = body;
    }

    /// <summary>
    /// The `type` the web sent.
    /// </summary>
    public string Type { get; }

    public JsonElement Body { get; }

    /// <summary>
    /// The bridge message this carries, or null when the type is not the bridge one, there is no
    /// message, or the message is not well-formed.
    /// </summary>
    public BridgeMessage? Bridge =>
        Type == BridgeType && Body.TryGetProperty("message", out var message)
            ? BridgeMessage.Parse(message)
            : null;

    /// <summary>
    /// Null unless the string is a JSON object with a string `type`, or a JSON string holding one.
    /// </summary>
    public static WebMessageEnvelope? Parse(string json)
    {
        try
        {
            using var document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind == JsonValueKind.String)
            {
                // A JSON string is unwrapped one level and parsed again, so a double-stringified
                // envelope still reads; each extra level recurses once more.
                return Parse(document.RootElement.GetString() ?? "");
            }
            if (document.RootElement.ValueKind != JsonValueKind.Object
                || !document.RootElement.TryGetProperty("type", out var type)
                || type.ValueKind != JsonValueKind.String)
            {
                return null;
            }
            // The root is cloned because the document is disposed when this method returns.
            return new WebMessageEnvelope(type.GetString()!, document.RootElement.Clone());
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

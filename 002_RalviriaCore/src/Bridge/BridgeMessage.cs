using System;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Ralviria.Core.Bridge;

/// <summary>
/// One message from the page's bridge adapter, as the native side hears it.
///
/// What travels is JSON: the page stringifies its message and the platform hands the string
/// across. A page that is not ours can put anything on the bridge, so parsing checks the shape
/// before anything downstream reads it.
/// </summary>
public sealed class BridgeMessage
{
    private BridgeMessage(string id, string component, string @event, JsonElement data, Uri? metadataUrl)
    {
        Id = id;
        Component = component;
        Event = @event;
        Data = data;
        MetadataUrl = metadataUrl;
    }

    /// <summary>
    /// Correlates a reply with the event it answers.
    /// </summary>
    public string Id { get; }

    public string Component { get; }

    public string Event { get; }

    /// <remarks>
    /// A payload sent without data, or with data that is not an object, reads as an empty object
    /// rather than no data at all, so every leaf's parser can reach into it without a null branch.
    /// </remarks>
    public JsonElement Data { get; }

    /// <summary>
    /// The URL the web view was on when the page sent this, or null when the page didn't say.
    /// </summary>
    /// <remarks>
    /// Read from data.metadata.url, and only when it is an absolute URL.
    /// </remarks>
    public Uri? MetadataUrl { get; }

    /// <summary>
    /// Null unless this is a well-formed bridge message: an object with an id and a non-empty
    /// component and event.
    /// </summary>
    public static BridgeMessage? Parse(JsonElement message)
    {
        if (message.ValueKind != JsonValueKind.Object)
        {
            return null;
        }
        // The id may be empty, unlike component and event; a numeric id is kept as its raw JSON
        // text.
        if (Text(message, "id") is not string id
            || Text(message, "component") is not string component || component.Length == 0
            || Text(message, "event") is not string evt || evt.Length == 0)
        {
            return null;
        }
        // Clone detaches the data from the caller's document, which Parse(string) disposes right
        // after this returns.
        var data = message.TryGetProperty("data", out var child) && child.ValueKind == JsonValueKind.Object
            ? child.Clone()
            : EmptyObject;
        Uri? metadataUrl = null;
        // A missing or malformed metadata object leaves MetadataUrl null without failing the
        // message.
        if (data.TryGetProperty("metadata", out var metadata) && metadata.ValueKind == JsonValueKind.Object
            && Text(metadata, "url") is string metadataUrlText
            && Uri.TryCreate(metadataUrlText, UriKind.Absolute, out var parsedMetadataUrl))
        {
            metadataUrl = parsedMetadataUrl;
        }
        return new BridgeMessage(id, component, evt, data, metadataUrl);
    }

    /// <summary>
    /// An empty JSON object, so a payload without one still parses to something the leaves'
    /// parsers can read data off without a null branch apiece. Parsed once: a cloned JsonElement
    /// is read-only, so one instance is safe to hand out.
    /// </summary>
    private static readonly JsonElement EmptyObject =
        JsonDocument.Parse("{}").RootElement.Clone();

    /// <summary>
    /// Null unless the string is a well-formed bridge message.
    /// </summary>
    public static BridgeMessage? Parse(string json)
    {
        try
        {
            using var document = JsonDocument.Parse(json);
            // A root that parses but is not an object falls through to the object check and
            // returns null.
            return Parse(document.RootElement);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// A string value, or a number's JSON text; null for anything else or a missing key.
    /// </summary>
    public string? String(string name) => Text(Data, name);

    /// <summary>
    /// A string "true" or a number is not a bool here and reads as null.
    /// </summary>
    public bool? Bool(string name) => Data.TryGetProperty(name, out var value)
        && value.ValueKind is JsonValueKind.True or JsonValueKind.False
            ? value.GetBoolean()
            : null;

    /// <summary>
    /// A number outside Int32 range or with a fraction, such as 1.5, reads as null rather than
    /// being truncated.
    /// </summary>
    public int? Int(string name) => Data.TryGetProperty(name, out var value)
        && value.ValueKind == JsonValueKind.Number
        && value.TryGetInt32(out var number)
            ? number
            : null;

    /// <summary>
    /// The message as the page gets it back for a leaf that is answering one: the id that
    /// correlates it, the event (this one's unless another is given) and the data the native side
    /// had for it. Null data is sent as an empty object.
    /// </summary>
    public string Reply(string? @event = null, JsonObject? data = null)
    {
        // The id and component are always this message's own; only event and data can be swapped
        // for the reply.
        var reply = new JsonObject
        {
            ["id"] = Id,
            ["component"] = Component,
            ["event"] = @event ?? Event,
            ["data"] = data ?? new JsonObject()
        };
        return reply.ToJsonString();
    }

    /// <summary>
    /// A number's JSON text stands in for a string, so a value sent as a number (<c>{"count":42}</c>)
    /// still reads.
    /// </summary>
    private static string? Text(JsonElement element, string name) => element.TryGetProperty(name, out var value)
        ? value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number => value.GetRawText(),

            _ => null
        }
        : null;
}

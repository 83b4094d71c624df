using System;
using System.Text.Json;

namespace Ralviria.Core.Bridge;

/// <summary>
/// A page asked for a preview of a link. Nothing else: the card needs the link and nothing about
/// the page that holds it.
/// </summary>
public sealed record LinkPreviewRequest(Uri Url)
{
    /// <summary>
    /// Null unless this is a preview request with an absolute URL.
    /// </summary>
    public static LinkPreviewRequest? From(BridgeMessage message)
    {
        // All three checks share one condition; a relative url fails TryCreate with Absolute kind
        // and is refused with the rest.
        if (message.Component != "link-preview"
            || message.Event != "preview"
            || !Uri.TryCreate(message.String("url"), UriKind.Absolute, out var url))
        {
            return null;
        }
        return new LinkPreviewRequest(url);
    }
}

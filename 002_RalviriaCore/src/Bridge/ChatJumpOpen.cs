using System;
using System.Text.Json;

namespace Ralviria.Core.Bridge;

/// <summary>
/// A page asked that a message be opened where it lives rather than where it links to. Nothing
/// else: the native side decides what "open" means, and it does so by going to the URL.
/// </summary>
public sealed record ChatJumpOpen(Uri Url)
{
    /// <summary>
    /// Null unless this is an open request for an absolute http(s) URL, the only kind a web view
    /// will follow.
    /// </summary>
    public static ChatJumpOpen? From(BridgeMessage message)
    {
        if (message.Component != "chat-jump"
            || message.Event != "open"
            || !Uri.TryCreate(message.String("url"), UriKind.Absolute, out var url)
            || (url.Scheme != Uri.UriSchemeHttps && url.Scheme != Uri.UriSchemeHttp))
        {
            return null;
        }
        return new ChatJumpOpen(url);
    }
}

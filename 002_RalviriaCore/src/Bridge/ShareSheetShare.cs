using System;
using System.Text.Json;

namespace Ralviria.Core.Bridge;

/// <summary>
/// A page asked to share something. Nothing else: the platform sheet only takes a link and its
/// title.
/// </summary>
public sealed record ShareSheetShare(Uri Url, string Title)
{
    /// <summary>
    /// Null unless this is a share request with an absolute URL.
    /// </summary>
    public static ShareSheetShare? From(BridgeMessage message)
    {
        if (message.Component != "share-sheet" || message.Event != "share")
        {
            return null;
        }
        // TryCreate with a null or unparsable url fails rather than throwing, so a message without
        // a url is refused here.
        if (!Uri.TryCreate(message.String("url"), UriKind.Absolute, out var url))
        {
            return null;
        }
        // A missing title becomes an empty string, so the sheet always gets a non-null title.
        return new ShareSheetShare(url, message.String("title") ?? "");
    }
}

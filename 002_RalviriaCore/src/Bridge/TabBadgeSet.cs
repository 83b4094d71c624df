using System;
using System.Text.Json;

namespace Ralviria.Core.Bridge;

/// <summary>
/// The web view telling the shell whether a tab's badge shows a dot. A message that names no tab
/// means Settings, and one that says nothing about the dot clears it.
/// </summary>
public sealed record TabBadgeSet(string Tab, bool Dot)
{
    public static TabBadgeSet? From(BridgeMessage message)
    {
        if (message.Component != "tab-badge" || message.Event != "set")
        {
            return null;
        }
        // A tab sent as a number still reads, as its JSON text, because String accepts numbers.
        return new TabBadgeSet(message.String("tab") ?? "settings", message.Bool("dot") ?? false);
    }
}

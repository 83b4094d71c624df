using System.Text.Json.Nodes;
using Ralviria.Core.Bridge;
using Ralviria.Core.Commands;

namespace Ralviria.Core.WebShell;

/// <summary>
/// The per-server configuration the page adapters read, injected before them: which origin is the
/// app's own, which bridge components the app answers, and which keys are the app's.
/// </summary>
public static class ShellScriptConfig
{
    /// <summary>
    /// Sets up <c>window.__ralviriaShell</c> on the server's own top-level pages only, so the
    /// adapters after it do nothing in a frame or on a foreign page. Every document gets its own
    /// <c>doc</c> token, which the page's messages carry and the app's answers hand back.
    /// </summary>
    public static string Prelude(Server server)
    {
        var keys = new JsonArray();
        foreach (var key in Shortcuts.PageKeys)
        {
            keys.Add(new JsonObject
            {
                ["key"] = key.VirtualKey,
                ["ctrl"] = key.Ctrl,
                ["shift"] = key.Shift,
                ["alt"] = key.Alt,
                ["kept"] = key.KeptByFocusedEditor,
            });
        }
        // Save is the page's own command, so its chord is handed over apart from the app's keys.
        var save = Shortcuts.Spec(AppCommand.SaveNote).PrimaryChord!;
        var config = new JsonObject
        {
            ["origin"] = server.BaseUri.GetLeftPart(UriPartial.Authority),
            ["components"] = new JsonArray(BridgeComponents.Registered.Select(name => (JsonNode?)name).ToArray()),
            ["pageKeys"] = keys,
            ["save"] = new JsonObject
            {
                ["key"] = save.VirtualKey,
                ["ctrl"] = save.Modifiers.HasFlag(KeyModifiers.Control),
                ["shift"] = save.Modifiers.HasFlag(KeyModifiers.Shift),
                ["alt"] = save.Modifiers.HasFlag(KeyModifiers.Alt),
            },
        };
        return "(function () {\n" +
            "  var config = " + config.ToJsonString() + ";\n" +
            "  if (window.top !== window || location.origin !== config.origin) return;\n" +
            "  var shell = window.__ralviriaShell = { config: config, doc: Math.random().toString(36).slice(2) };\n" +
            "  shell.post = function (message) { message.doc = shell.doc; window.chrome.webview.postMessage(message); };\n" +
            "})();\n;\n";
    }
}

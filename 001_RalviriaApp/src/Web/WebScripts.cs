using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Ralviria.Core;
using Ralviria.Core.WebShell;

namespace Ralviria.App.Web;

/// <summary>The documents the windows hand their WebViews: the embedded adapters and hooks.</summary>
public static class WebScripts
{
    /// <summary>
    /// Joined in this order, each file's text separated from the next by a semicolon on its own
    /// line, so a script that does not end its last statement cannot run into the next one.
    /// </summary>
    private static readonly string[] Names = ["turbo_adapter.js", "bridge_adapter.js", "shell_hooks.js"];

    /// <summary>
    /// Built on the first call and reused after; a later call with another server still gets the
    /// first server's prelude.
    /// </summary>
    private static string? _combined;

    /// <summary>
    /// Each script checks for window.__ralviriaShell and its part before calling it, so a page
    /// without the injected helpers gets false or null instead of a script error.
    /// </summary>
    public const string Reload = "(function(){var s=window.__ralviriaShell; if(s&&s.turbo){s.turbo.reload();return true} return false})();";
    public const string IsDirty = "(function(){var s=window.__ralviriaShell; return !!(s&&s.hooks&&s.hooks.isDirty())})();";
    public const string FocusFirstField = "(function(){var s=window.__ralviriaShell; if(s&&s.hooks) s.hooks.focusFirstField()})();";
    /// <summary>Lets go the form post the page's hooks held for the app.</summary>
    public const string Submit = "(function(){var s=window.__ralviriaShell; if(s&&s.hooks) s.hooks.submit()})();";
    /// <summary>The page as served, for a form's reply routed on.</summary>
    public const string Document = "document.documentElement.outerHTML;";
    /// <summary>
    /// Resolved against the page's own address, so a relative meta content becomes an absolute URL;
    /// null when the meta tag or its content is missing.
    /// </summary>
    public const string NewNoteUrl = "(function(){var m=document.querySelector('meta[name=\"ralviria-new-note\"]'); return m&&m.content?new URL(m.content,location.href).href:null})();";

    /// <summary>The prelude the server chose followed by every embedded adapter, built once.</summary>
    public static string Combined(Ralviria.Core.Server server) => _combined ??=
        ShellScriptConfig.Prelude(server) + string.Join("\n;\n", Names.Select(Read));

    /// <summary>
    /// Reads one embedded script by file name, matching either the bare name or any resource name
    /// that ends in "." plus the name.
    /// </summary>
    private static string Read(string name)
    {
        var assembly = typeof(WebScripts).Assembly;
        var entry = assembly.GetManifestResourceNames()
            .FirstOrDefault(entry => entry.EndsWith("." + name, StringComparison.Ordinal) || entry == name)
            ?? throw new InvalidOperationException(
                $"The script {name} is not embedded (Ralviria.App.csproj, Web\\Scripts\\*.js).");
        // The entry was just found among the manifest names, so the stream is taken as present.
        using var stream = assembly.GetManifestResourceStream(entry)!;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Every string goes through Json so quotes and backslashes are escaped into JavaScript
    /// literals; a null action becomes the literal null, a null doc the empty string.
    /// </summary>
    public static string Proceed(string proposalId, string? action, string? doc) =>
        $"window.__ralviriaShell && window.__ralviriaShell.turbo && window.__ralviriaShell.turbo.proceed({Json(proposalId)}, {(action is null ? "null" : Json(action))}, {Json(doc ?? "")});";

    public static string Discard(string proposalId, string? doc) =>
        $"window.__ralviriaShell && window.__ralviriaShell.turbo && window.__ralviriaShell.turbo.discard({Json(proposalId)}, {Json(doc ?? "")});";

    public static string Fallback(string proposalId, string? doc) =>
        $"window.__ralviriaShell && window.__ralviriaShell.turbo && window.__ralviriaShell.turbo.fallback({Json(proposalId)}, {Json(doc ?? "")});";

    /// <summary>
    /// optionsJson is placed into the script as it is, so it must already be valid JSON text.
    /// </summary>
    public static string VisitLocation(Uri url, string optionsJson) =>
        $"(function(){{var s=window.__ralviriaShell; if(s&&s.turbo){{s.turbo.visitLocation({Json(url.AbsoluteUri)}, {optionsJson});return true}} return false}})();";

    /// <summary>
    /// replyJson is placed into the script as it is; only doc is escaped here.
    /// </summary>
    public static string BridgeReply(string replyJson, string doc) =>
        $"window.__ralviriaShell && window.__ralviriaShell.bridge && window.__ralviriaShell.bridge.reply({replyJson}, {Json(doc)});";

    /// <summary>The page zoom, handed to the page's hooks.</summary>
    public static string Zoom(double factor) =>
        "window.__ralviriaShell && window.__ralviriaShell.hooks && window.__ralviriaShell.hooks.zoom("
        + factor.ToString(System.Globalization.CultureInfo.InvariantCulture) + ");";

    /// <summary>
    /// The double negation turns whatever find returns, or a missing helper, into true or false.
    /// </summary>
    public static string Find(string text, bool backwards) =>
        $"!!(window.__ralviriaShell && window.__ralviriaShell.hooks && window.__ralviriaShell.hooks.find({Json(text)}, {(backwards ? "true" : "false")}));";

    /// <summary>A text-editing command, run through the page's hooks; null when there are none.</summary>
    public static string Edit(string command) =>
        "(window.__ralviriaShell && window.__ralviriaShell.hooks) ? window.__ralviriaShell.hooks.edit("
        + Json(command) + ") : null;";

    /// <summary>
    /// A JSON string literal is also a valid JavaScript string literal, with quotes and escapes
    /// included.
    /// </summary>
    private static string Json(string value) => JsonSerializer.Serialize(value);
}

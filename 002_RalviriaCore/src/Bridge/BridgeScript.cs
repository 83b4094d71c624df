namespace Ralviria.Core.Bridge;

/// <summary>
/// The scripts the platforms run against the web view's document, kept in one place rather than
/// spelled out by each platform.
/// </summary>
public static class BridgeScript
{
    /// <summary>
    /// Tells the page to restore itself, for a push or back that lands on the URL the web view
    /// already holds.
    /// </summary>
    public const string Restore = "document.dispatchEvent(new Event('native:restore'));";

    /// <summary>
    /// The script a reply is handed back with. The caller quotes the reply itself; the guard makes
    /// the script do nothing on a page without window.HotwireNative.web.
    /// </summary>
    public static string Receive(string replyJson) =>
        "window.HotwireNative" +
        " && window.HotwireNative.web" +
        " && window.HotwireNative.web.receive("
        + replyJson
        + ");";
}

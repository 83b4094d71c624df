namespace Ralviria.Core.WebShell;

/// <summary>
/// The Zone.Identifier alternate data stream the WebView host writes on every file it
/// saves from a page's download. The container's engine is standing
/// in for a browser, so a downloaded file receives the same provenance mark a browser
/// would put on it.
/// </summary>
public static class MarkOfTheWeb
{
    /// <summary>
    /// Appended to the saved file's path to reach its alternate data stream.
    /// </summary>
    public const string StreamSuffix = ":Zone.Identifier";

    /// <summary>
    /// One <c>Zone.Identifier</c> stream per saved file, always written. Zone
    /// 3 marks content from the Internet zone, <c>HostUrl</c> names the Ralviria server the
    /// bytes were saved from rather than the signed short-lived address the container
    /// fetched them with. A <c>ReferrerUrl</c> line is deliberately left out.
    /// </summary>
    public static string Content(Server server) =>
        "[ZoneTransfer]\r\n"
        + "ZoneId=3\r\n"
        + $"HostUrl={server.BaseUri.GetLeftPart(UriPartial.Authority)}/\r\n";
}

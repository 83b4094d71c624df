namespace Ralviria.Core;

/// <summary>
/// The app's user-agent mark. The server reads it to know a request comes from the Windows app,
/// and which bridge components the app's pages may talk to.
/// </summary>
public static class UserAgent
{
    /// <summary>
    /// The mark alone, e.g. <c>Ralviria Windows; bridge-components: [nav-button form-submit]</c>;
    /// the components keep their order.
    /// </summary>
    public static string Prefix(IReadOnlyList<string> components) =>
        $"Ralviria Windows; bridge-components: [{string.Join(' ', components)}]";

    /// <summary>
    /// The mark in front of what the web view reports of itself. A user agent that already starts
    /// with the mark is returned as it is, so a view prepared twice does not carry it twice.
    /// </summary>
    public static string Compose(IReadOnlyList<string> components, string platformUserAgent)
    {
        var prefix = Prefix(components);
        return platformUserAgent.StartsWith(prefix, StringComparison.Ordinal)
            ? platformUserAgent
            : $"{prefix} {platformUserAgent}";
    }
}

namespace Ralviria.Core.Auth;

/// <summary>
/// A typed view of the query that lands on the app's registered callback.
/// </summary>
/// <param name="RawQuery">The query exactly as it was received.</param>
public sealed record OAuthCallback(string? RawQuery, string? Token, string? Provider, string? Error)
{
    /// <summary>
    /// True when the callback carried an <c>error</c> value.
    /// </summary>
    public bool IsError => Error is not null;
}

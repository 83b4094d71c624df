using System;
using System.Security.Cryptography;
using System.Text;

namespace Ralviria.Core.Auth;

/// <summary>
/// What authenticates a provider callback back to the native app that started it.
/// </summary>
/// <remarks>
/// The start address carries the challenge; the callback lands on the app's own URI scheme, and
/// the exchange request carries the verifier, which the server checks against that challenge. Only
/// the app that started the flow holds the verifier, so only it can finish the flow.
/// </remarks>
public sealed class OAuthHandoff
{
    /// <summary>
    /// The scheme the callback travels back on.
    /// </summary>
    public const string CallbackScheme = "ralviria";

    public const string CallbackHost = "oauth";

    /// <summary>
    /// The platform the start address names.
    /// </summary>
    public const string Platform = "windows";

    private OAuthHandoff(string verifier)
    {
        Verifier = verifier;
        Challenge = ChallengeFor(verifier);
    }

    /// <summary>
    /// The secret. It travels only in the exchange address.
    /// </summary>
    public string Verifier { get; }

    /// <summary>
    /// SHA256 of the verifier's UTF-8 bytes, base64url without padding.
    /// </summary>
    public string Challenge { get; }

    /// <summary>
    /// 32 random bytes give a 43-character verifier once base64url drops the one padding character.
    /// </summary>
    public static OAuthHandoff Create() =>
        new(Base64Url(RandomNumberGenerator.GetBytes(32)));

    public static OAuthHandoff FromVerifier(string verifier) => new(verifier);

    public static string ChallengeFor(string verifier) =>
        Base64Url(SHA256.HashData(Encoding.UTF8.GetBytes(verifier)));

    /// <summary>
    /// The address the platform hands the web view to start the flow from.
    /// </summary>
    /// <remarks>
    /// Any challenge or platform already in the start link is replaced by this flow's own.
    /// </remarks>
    public Uri StartUrl(Uri startLink, Server server)
    {
        // Both the host and the exact path must match; the check throws rather than returning null
        // so a wrong start link cannot be sent silently.
        if (!server.IsOwn(startLink) || startLink.AbsolutePath != "/native_oauth/start")
        {
            // The challenge ties the callback to this flow, so it goes only to the app's own start address.
            throw new ArgumentException(
                "Only the app's own /native_oauth/start starts a sign-in.", nameof(startLink));
        }
        // Removing first keeps a duplicate challenge or platform from surviving next to this
        // flow's own.
        return UrlQuery.With(
            UrlQuery.With(
                UrlQuery.Without(UrlQuery.Without(startLink, "challenge"), "platform"),
                "challenge", Challenge),
            "platform", Platform);
    }

    /// <summary>
    /// Whether a URL is this app's own callback: its scheme and host, compared without case.
    /// </summary>
    public static bool IsCallback(Uri? url) =>
        url is { IsAbsoluteUri: true }
        && string.Equals(url.Scheme, CallbackScheme, StringComparison.OrdinalIgnoreCase)
        && string.Equals(url.Host, CallbackHost, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The callback, with its own query kept exactly as it arrived. Null unless it is this app's
    /// callback and carries a token or an error.
    /// </summary>
    public static OAuthCallback? ParseCallback(Uri? url)
    {
        if (!IsCallback(url))
        {
            return null;
        }
        // The query keeps its percent-encoding as it arrived, so ExchangeUrl can forward it
        // unchanged.
        var raw = url!.Query.TrimStart('?');
        if (raw.Length == 0)
        {
            return null;
        }
        var token = UrlQuery.Get(url, "token");
        var provider = UrlQuery.Get(url, "provider");
        var error = UrlQuery.Get(url, "error");
        // An empty token or error counts as absent, so a callback carrying neither is refused.
        if (string.IsNullOrEmpty(token) && string.IsNullOrEmpty(error))
        {
            return null;
        }
        return new OAuthCallback(
            raw, string.IsNullOrEmpty(token) ? null : token,
            string.IsNullOrEmpty(provider) ? null : provider,
            string.IsNullOrEmpty(error) ? null : error);
    }

    /// <summary>
    /// The exchange address for one callback: the server's `/native_oauth/exchange`, the
    /// callback's query verbatim, and this flow's verifier. Nothing is decoded or re-encoded on
    /// the way.
    /// </summary>
    public Uri ExchangeUrl(OAuthCallback callback, Server server) => new Uri(
        server.Resolve("native_oauth/exchange").GetLeftPart(UriPartial.Path)
        + "?" + callback.RawQuery + "&verifier=" + Verifier);

    /// <remarks>
    /// URL-safe, unpadded (RFC 4648 §5): '+' and '/' become '-' and '_', and '=' padding is
    /// dropped.
    /// </remarks>
    private static string Base64Url(byte[] bytes) =>
        Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_').TrimEnd('=');
}

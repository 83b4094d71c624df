/*
 * Checks the native sign-in handoff against the production server: the start link gets this flow's
 * challenge and a windows platform, the app-scheme callback is read into a token or an error, and
 * the exchange link carries the verifier. It also pins the ten-minute window in which a return
 * still belongs to a pending sign-in, where the app lands after signing in, and how a page's flash
 * notice is read from its meta tag. Each test builds its own values; only the server is shared.
 */
using Ralviria.Core.Auth;
using Ralviria.Core.WebShell;

namespace Ralviria.Core.Tests;

public class AuthTests
{
    /// <summary>
    /// Every expected link below is built under the production host, so changing this server
    /// changes every expectation.
    /// </summary>
    private static readonly Server Server = Server.Production;

    [Fact]
    public void Sign_in_starts_with_this_flow_challenge_and_finishes_with_its_verifier()
    {
        // The expectations read the challenge and verifier back from this handoff instead of
        // fixing them.
        var handoff = OAuthHandoff.Create();

        // The incoming start link already carries a challenge and an ios platform; both are
        // replaced, while the provider keeps its value and place.
        var start = handoff.StartUrl(new Uri("https://ralviria.com/native_oauth/start?provider=google&challenge=old&platform=ios"), Server);
        // The token arrives percent-escaped; the callback holds it unescaped and the exchange link
        // escapes it again.
        var callback = OAuthHandoff.ParseCallback(new Uri("ralviria://oauth?token=abc%2Bdef&provider=google&state=x"));
        var exchange = OAuthReturn.ExchangeUrl(callback!, handoff.Verifier, Server);

        Assert.Equal($"https://ralviria.com/native_oauth/start?provider=google&challenge={handoff.Challenge}&platform=windows", start.AbsoluteUri);
        // 43 characters is what unpadded base64url makes of 32 bytes: 32 × 8 / 6 rounded up.
        Assert.Equal(43, handoff.Verifier.Length);
        Assert.Equal(("abc+def", "google", false), (callback!.Token, callback.Provider, callback.IsError));
        Assert.Equal($"https://ralviria.com/native_oauth/exchange?token=abc%2Bdef&provider=google&verifier={handoff.Verifier}", exchange.AbsoluteUri);
    }

    [Fact]
    public void The_challenge_is_the_unpadded_base64url_sha256_of_the_verifier()
    {
        // RFC 7636, appendix B.
        var handoff = OAuthHandoff.FromVerifier("dBjftJeZ4CVP-mB92K27uhbUJU1p1r_wW1gFWFOEjXk");

        // A fixed verifier pins the derivation to one known challenge.
        Assert.Equal("E9Melhoa2OwvFrEMTJguCHaoeK1t8URWbuGJSstw-cM", handoff.Challenge);
        // An error callback still leads to the exchange endpoint, with the error in place of token
        // and provider, followed by the verifier.
        Assert.Equal("https://ralviria.com/native_oauth/exchange?error=denied&verifier=dBjftJeZ4CVP-mB92K27uhbUJU1p1r_wW1gFWFOEjXk",
            handoff.ExchangeUrl(new OAuthCallback("error=denied", null, null, "denied"), Server).AbsoluteUri);
    }

    [Fact]
    public void Only_the_app_own_start_page_starts_a_sign_in()
    {
        var handoff = OAuthHandoff.Create();

        // A start page on another host, or another path on the server's own host, is refused with
        // an exception rather than rewritten.
        Assert.Throws<ArgumentException>(() => handoff.StartUrl(new Uri("https://example.com/native_oauth/start"), Server));
        Assert.Throws<ArgumentException>(() => handoff.StartUrl(new Uri("https://ralviria.com/native_oauth/other"), Server));
    }

    [Fact]
    public void Only_the_app_callback_with_a_token_or_an_error_is_read()
    {
        // Scheme and host match regardless of case, and an error next to an empty token reads as
        // an error callback with a null token.
        var error = OAuthHandoff.ParseCallback(new Uri("RALVIRIA://OAUTH?error=access_denied&token="));

        Assert.Equal((true, null, "access_denied"), (error!.IsError, error.Token, error.Error));
        // Null for a callback with neither token nor error, an empty token alone, another host
        // under the app scheme, or the right host under https.
        Assert.Null(OAuthHandoff.ParseCallback(new Uri("ralviria://oauth")));
        Assert.Null(OAuthHandoff.ParseCallback(new Uri("ralviria://oauth?provider=google&token=")));
        Assert.Null(OAuthHandoff.ParseCallback(new Uri("ralviria://other?token=1")));
        Assert.Null(OAuthHandoff.ParseCallback(new Uri("https://oauth/?token=1")));
        // A null URI is no callback and raises nothing.
        Assert.False(OAuthHandoff.IsCallback(null));
    }

    [Fact]
    public void A_return_belongs_to_a_sign_in_for_ten_minutes_on_a_clock_that_has_not_stepped_back()
    {
        var started = DateTimeOffset.UtcNow;

        // Exactly ten minutes is still pending, so the bound is inclusive; one second later is
        // not.
        Assert.True(OAuthReturn.StillPending(started, started.AddMinutes(10)));
        Assert.False(OAuthReturn.StillPending(started, started.AddMinutes(10).AddSeconds(1)));
        // A current time before the start, as after the clock stepped back, ends the wait.
        Assert.False(OAuthReturn.StillPending(started, started.AddSeconds(-1)));
    }

    [Fact]
    public void After_sign_in_a_held_link_wins_then_an_own_location_that_moves_on()
    {
        var held = new Uri("https://ralviria.com/notes/3");
        var start = new Uri("https://ralviria.com/dashboard");

        // A held link wins even when the page names its own location.
        Assert.Equal(held, AuthLanding.Destination(held, "https://ralviria.com/settings", start, Server));
        Assert.Equal(new Uri("https://ralviria.com/settings"), AuthLanding.Destination(null, "https://ralviria.com/settings", start, Server));
        // A location on the start page's path is no move and gives null, even with a query added.
        Assert.Null(AuthLanding.Destination(null, "https://ralviria.com/dashboard?welcome=1", start, Server));
        // A foreign host, a relative path or no location all give null.
        Assert.Null(AuthLanding.Destination(null, "https://example.com/settings", start, Server));
        Assert.Null(AuthLanding.Destination(null, "/settings", start, Server));
        Assert.Null(AuthLanding.Destination(null, null, start, Server));
    }

    [Fact]
    public void A_page_flash_is_read_from_its_meta_tag_and_unescaped_once()
    {
        var flash = NativeFlash.FromHtml("""
            <head><meta name="ralviria-flash" data-kind="alert" content="Can&#39;t save &quot;a&quot; &amp;lt;b&gt;"></head>
            """);

        // The content is unescaped once: &#39;, &quot; and &amp; become their characters, so the
        // doubly escaped &amp;lt; ends as &lt;; data-kind alert marks it an alert.
        Assert.Equal(new NativeFlash("Can't save \"a\" &lt;b>", true), flash);
        // Without data-kind the flash is no alert.
        Assert.False(NativeFlash.FromHtml("""<meta name="ralviria-flash" content="Saved">""")!.IsAlert);
        Assert.Null(NativeFlash.FromHtml("""<meta name="ralviria-flash" content="">"""));
        // The reader expects name before content; with the attributes swapped it finds nothing, as
        // it does for empty content or null HTML.
        Assert.Null(NativeFlash.FromHtml("""<meta content="x" name="ralviria-flash">"""));
        Assert.Null(NativeFlash.FromHtml(null));
    }
}

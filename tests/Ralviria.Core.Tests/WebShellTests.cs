/*
 * Checks the web shell's small decision rules: whether a visit skips routing, how action words
 * parse, what a clicked link does, how permission requests are answered and which links may be
 * previewed. It also covers which response headers pass through and the text of the mark put on
 * downloads. Each rule is a static call on its inputs and, where needed, the Server, so the tests
 * call them directly.
 */
using Ralviria.Core.Routing;
using Ralviria.Core.WebShell;

namespace Ralviria.Core.Tests;

public class WebShellTests
{
    private static readonly Server Server = Server.Production;

    [Fact]
    public void A_restore_or_a_start_on_the_page_already_shown_proceeds_without_routing()
    {
        // The page already shown carries an auto_open query.
        var shown = new Uri("https://ralviria.com/notes/5?auto_open=1");

        // A restore proceeds whatever the URLs are.
        Assert.True(VisitPolicy.ProceedsWithoutRouting(VisitAction.Restore, new Uri("https://ralviria.com/tags"), shown, VisitSource.ListSide));
        // From start, /notes/5#top matches the shown page despite the fragment and the missing
        // auto_open, but ?v=2 does not match. From the list side, even the same page goes through
        // routing.
        Assert.True(VisitPolicy.ProceedsWithoutRouting(VisitAction.Advance, new Uri("https://ralviria.com/notes/5#top"), shown, VisitSource.Start));
        Assert.False(VisitPolicy.ProceedsWithoutRouting(VisitAction.Advance, new Uri("https://ralviria.com/notes/5"), shown, VisitSource.ListSide));
        Assert.False(VisitPolicy.ProceedsWithoutRouting(VisitAction.Advance, new Uri("https://ralviria.com/notes/5?v=2"), shown, VisitSource.Start));
        // With no page shown, a replace is routed.
        Assert.False(VisitPolicy.ProceedsWithoutRouting(VisitAction.Replace, shown, null, VisitSource.Start));
    }

    [Fact]
    public void Visit_words_and_views_that_stay_put()
    {
        // The unknown word "jump" reads as Advance.
        Assert.Equal([VisitAction.Advance, VisitAction.Replace, VisitAction.Restore, VisitAction.Advance],
            new[] { "advance", "replace", "restore", "jump" }.Select(VisitPolicy.ParseAction));
        // Every action's word parses back to the same action.
        Assert.All(Enum.GetValues<VisitAction>(), action => Assert.Equal(action, VisitPolicy.ParseAction(VisitPolicy.ActionWord(action))));
        Assert.True(VisitPolicy.StaysInProposingView(RouteKind.StayInModal));
        Assert.False(VisitPolicy.StaysInProposingView(RouteKind.NotePane));
        // Relative URIs never count as the same page, even when they are equal.
        Assert.False(VisitPolicy.SamePage(new Uri("/a", UriKind.Relative), new Uri("/a", UriKind.Relative)));
    }

    [Fact]
    public void A_link_is_routed_launched_opened_in_a_note_window_or_ignored()
    {
        // A foreign https link in the same window is handed to the router rather than opened
        // outside.
        Assert.Equal(LinkAction.Route, LinkPolicy.For(new Uri("https://example.com/"), newWindow: false, Server));
        // Mail and phone links launch their scheme whether or not a new window is asked for.
        Assert.Equal(LinkAction.LaunchScheme, LinkPolicy.For(new Uri("mailto:a@example.com"), newWindow: true, Server));
        Assert.Equal(LinkAction.LaunchScheme, LinkPolicy.For(new Uri("tel:+15551234"), newWindow: false, Server));
        // In a new window, a team-scoped note opens a note window, while its edit page or a
        // foreign note opens externally.
        Assert.Equal(LinkAction.OpenNoteWindow, LinkPolicy.For(new Uri("https://ralviria.com/teams/2/notes/5"), newWindow: true, Server));
        Assert.Equal(LinkAction.OpenExternally, LinkPolicy.For(new Uri("https://ralviria.com/notes/5/edit"), newWindow: true, Server));
        Assert.Equal(LinkAction.OpenExternally, LinkPolicy.For(new Uri("https://example.com/notes/5"), newWindow: true, Server));
        // An ftp link and a relative link are ignored.
        Assert.Equal(LinkAction.Ignore, LinkPolicy.For(new Uri("ftp://ralviria.com/notes/5"), newWindow: false, Server));
        Assert.Equal(LinkAction.Ignore, LinkPolicy.For(new Uri("notes/5", UriKind.Relative), newWindow: true, Server));
    }

    [Fact]
    public void Permissions_are_answered_by_kind_and_origin()
    {
        // Answers pair up in order with the calls below; the second argument flips clipboard and
        // download answers, and an unlisted kind such as Geolocation is denied.
        Assert.Equal(
            [PermissionAnswer.Allow, PermissionAnswer.Deny, PermissionAnswer.Allow, PermissionAnswer.Deny, PermissionAnswer.Allow,
             PermissionAnswer.DefaultBrowserBehavior, PermissionAnswer.Deny, PermissionAnswer.Deny],
            new[]
            {
                PermissionPolicy.For("ClipboardRead", true), PermissionPolicy.For("ClipboardRead", false),
                PermissionPolicy.For("MultipleAutomaticDownloads", true), PermissionPolicy.For("MultipleAutomaticDownloads", false),
                PermissionPolicy.For("Autoplay", false),
                PermissionPolicy.For("FileReadWrite", true), PermissionPolicy.For("FileReadWrite", false),
                PermissionPolicy.For("Geolocation", true),
            });
    }

    [Fact]
    public void Only_own_links_that_spend_nothing_are_previewed()
    {
        // A query like sort does not block a preview, and /auth is allowed.
        Assert.True(LinkPreviewPolicy.CanPreview(new Uri("https://ralviria.com/notes/5?sort=title"), Server));
        Assert.True(LinkPreviewPolicy.CanPreview(new Uri("https://ralviria.com/auth"), Server));
        Assert.False(LinkPreviewPolicy.CanPreview(new Uri("https://example.com/notes/5"), Server));
        // OAuth start, API paths, checkout pages and code or reset_token queries are refused,
        // matched without regard to case.
        Assert.False(LinkPreviewPolicy.CanPreview(new Uri("https://ralviria.com/native_oauth/start"), Server));
        Assert.False(LinkPreviewPolicy.CanPreview(new Uri("https://ralviria.com/API/notes"), Server));
        Assert.False(LinkPreviewPolicy.CanPreview(new Uri("https://ralviria.com/teams/7/checkout"), Server));
        Assert.False(LinkPreviewPolicy.CanPreview(new Uri("https://ralviria.com/notes/5?Code=1"), Server));
        Assert.False(LinkPreviewPolicy.CanPreview(new Uri("https://ralviria.com/notes/5?reset_token=x"), Server));
    }

    [Fact]
    public void Only_the_page_policy_headers_are_passed_through()
    {
        // Header names match without regard to case.
        Assert.True(ResponseHeaders.IsPassedThrough("content-security-policy"));
        Assert.True(ResponseHeaders.IsPassedThrough("X-Frame-Options"));
        Assert.False(ResponseHeaders.IsPassedThrough("Content-Length"));
        Assert.False(ResponseHeaders.IsPassedThrough("Set-Cookie"));
    }

    [Fact]
    public void A_download_is_marked_as_from_the_internet_zone_of_the_server()
    {
        // The server has a port and an /app path.
        var server = new Server(new Uri("http://localhost:5000/app"));

        // HostUrl is the server's origin with the /app path dropped, and each line ends in CRLF.
        Assert.Equal("[ZoneTransfer]\r\nZoneId=3\r\nHostUrl=http://localhost:5000/\r\n", MarkOfTheWeb.Content(server));
    }
}

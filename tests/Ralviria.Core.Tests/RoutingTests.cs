using Ralviria.Core;
using Ralviria.Core.Routing;

namespace Ralviria.Core.Tests;

public class RoutingTests
{
    private static readonly Server Server = Server.Production;
    private static readonly Router Router = new(Server, PathConfiguration.BuiltIn);

    private static RouteDecision Decide(string url, VisitSource source, bool pane = true) =>
        Router.Decide(new VisitRequest(new Uri(url), source) { PaneAvailable = pane });

    [Fact]
    public void A_note_link_from_the_list_side_opens_the_pane()
    {
        Assert.Equal(RouteKind.NotePane, Decide("https://ralviria.com/notes/12", VisitSource.ListSide).Kind);
    }
}

using System;

namespace Ralviria.Core.Auth;

/// <summary>
/// Where a native shell sends its web view after a login has finished, or null when it must stay
/// put.
/// </summary>
/// <remarks>
/// A held link wins. Otherwise the reported location, but only when it is the server's own, so a
/// foreign destination is refused, and not when it has the same path the login started on.
/// </remarks>
public static class AuthLanding
{
    public static Uri? Destination(Uri? heldLink, string? reportedLocation, Uri? startLocation, Server server)
    {
        if (heldLink is not null)
        {
            return heldLink;
        }
        // OwnUrl decides what counts as the server's own; a null here covers a missing, unparsable
        // or foreign location.
        var reported = server.OwnUrl(reportedLocation);
        if (reported is null)
        {
            return null;
        }
        // Only the path is compared, so a location that differs from the start only in its query
        // still counts as staying put.
        return startLocation is not null && reported.AbsolutePath == startLocation.AbsolutePath
            ? null
            : reported;
    }
}

using System;
using System.Text.Json;

namespace Ralviria.Core.Bridge;

/// <summary>
/// The login page in this app's own web view reporting what it did, so the app holding the shell
/// can show them as one.
/// </summary>
/// <remarks>
/// A missing authenticated flag reads as not authenticated. A set location is where the page
/// asks to go, which is why it goes through AuthLanding.Destination and gets its refusal to go
/// outside the server.
/// </remarks>
public sealed record AuthConnect(bool Authenticated, string? Location)
{
    public static AuthConnect? From(BridgeMessage message)
    {
        if (message.Component != "auth" || message.Event != "connect")
        {
            return null;
        }
        // Only a JSON true counts; a string "true" reads as null from Bool and so as not
        // authenticated.
        return new AuthConnect(message.Bool("authenticated") ?? false, message.String("location"));
    }
}

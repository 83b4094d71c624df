namespace Ralviria.Core.Api;

/// <summary>What kind of failure ended a request, as the screens tell them apart.</summary>
public enum FailureKind
{
    /// <summary>The request was cancelled before it finished.</summary>
    Aborted,
    /// <summary>The server no longer knows the session (401): sign-out takes over.</summary>
    AccessChanged,
    /// <summary>No answer came: no network, the server down, or too slow.</summary>
    Unreachable,
    /// <summary>The server answered with a failure, or with something that could not be read.</summary>
    Failed,
}

/// <summary>A native request the server answered with a failure status.</summary>
public sealed class NativeApiException(int status, string? serverMessage)
    : Exception(serverMessage is { Length: > 0 } ? serverMessage : $"The server answered {status}.")
{
    public int Status { get; } = status;

    /// <summary>The error the server's answer carried (<c>{"error": …}</c>), if any.</summary>
    public string? ServerMessage { get; } = serverMessage;
}

/// <summary>What to make of a failed request: its kind, and the words that tell the user.</summary>
public static class Failures
{
    public static FailureKind Classify(Exception error) => error switch
    {
        // HttpClient reports its own timeout as a cancellation that carries a TimeoutException.
        OperationCanceledException { InnerException: TimeoutException } => FailureKind.Unreachable,
        OperationCanceledException => FailureKind.Aborted,
        NativeApiException { Status: 401 } => FailureKind.AccessChanged,
        NativeApiException => FailureKind.Failed,
        HttpRequestException or IOException or TimeoutException => FailureKind.Unreachable,
        _ => FailureKind.Failed,
    };

    /// <summary>
    /// Whether the session or the right to what was asked for is gone (401, 403, 404, 410), so
    /// anything shown from before must not stay up as if still valid.
    /// </summary>
    public static bool IsAccessLost(Exception error) =>
        error is NativeApiException { Status: 401 or 403 or 404 or 410 };

    /// <summary>
    /// What a list says when it could not be loaded. <paramref name="noun"/> names the list
    /// ("The Inbox", "Folders"); <paramref name="showing"/> is whether it is on screen, where F5
    /// loads it again.
    /// </summary>
    public static (string Text, FailureKind Kind) ListMessage(Exception error, string noun, bool showing = true)
    {
        var kind = Classify(error);
        var retry = showing ? " Press F5 to try again." : "";
        var text = kind switch
        {
            FailureKind.AccessChanged => "You've been signed out. Sign in to see this again.",
            _ when IsAccessLost(error) => $"{noun} can't be shown: you no longer have access to it.",
            FailureKind.Unreachable => $"{noun} couldn't be loaded: the server can't be reached.{retry}",
            FailureKind.Aborted => $"{noun} stopped loading.{retry}",
            _ => $"{noun} couldn't be loaded.{retry}",
        };
        return (text, kind);
    }

    /// <summary>
    /// What to say about a write that failed: the server's own message for a 403 or 422 that
    /// carries one, otherwise what the kind of failure tells.
    /// </summary>
    public static string WriteMessage(Exception error)
    {
        if (error is NativeApiException { Status: 403 or 422, ServerMessage: { Length: > 0 } server })
        {
            return server;
        }
        return Classify(error) switch
        {
            FailureKind.AccessChanged => "You've been signed out. Sign in and try again.",
            FailureKind.Unreachable => "The server can't be reached, so nothing was changed. Check your connection and try again.",
            FailureKind.Aborted => "That was stopped before it finished.",
            _ when IsAccessLost(error) => "You no longer have access to that.",
            _ => "That couldn't be saved. Please try again.",
        };
    }
}

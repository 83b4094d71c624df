using System.Security;
using Microsoft.Win32;

namespace Ralviria.App.Release;

/// <summary>
/// The per-user <c>ralviria:</c> link protocol, under <c>HKCU\Software\Classes\ralviria</c>, which
/// brings sign-in callbacks and links back to this app.
/// </summary>
public static class ProtocolRegistration
{
    /// <summary>The URL scheme the app owns.</summary>
    public const string Scheme = "ralviria";

    private const string ClassKey = @"Software\Classes\" + Scheme;
    private const string CommandKey = ClassKey + @"\shell\open\command";

    /// <summary>
    /// Points the protocol at this copy's executable, or clears any registration when
    /// <paramref name="registered"/> is false.
    /// </summary>
    public static void Ensure(bool registered)
    {
        try
        {
            if (!registered)
            {
                Registry.CurrentUser.DeleteSubKeyTree(ClassKey, throwOnMissingSubKey: false);
                return;
            }

            var exe = Environment.ProcessPath;
            if (string.IsNullOrEmpty(exe))
            {
                return;
            }

            using var root = Registry.CurrentUser.CreateSubKey(ClassKey);
            root.SetValue("", "URL:Ralviria");
            root.SetValue("URL Protocol", "");
            using var command = Registry.CurrentUser.CreateSubKey(CommandKey);
            command.SetValue("", $"\"{exe}\" \"%1\"");
        }
        catch (Exception error) when (error is UnauthorizedAccessException or SecurityException or IOException)
        {
            // A launch goes on without the link handler; the next launch tries again.
        }
    }

    /// <summary>
    /// Deletes the registration only when its command runs an executable inside
    /// <paramref name="installRoot"/>, so another install's registration is left alone.
    /// </summary>
    public static void Remove(string installRoot)
    {
        string? command;
        using (var key = Registry.CurrentUser.OpenSubKey(CommandKey))
        {
            command = key?.GetValue("") as string;
        }
        if (string.IsNullOrEmpty(command))
        {
            return;
        }

        // The command is "<exe>" "%1": the executable is the first quoted part.
        var exe = command.StartsWith('"') ? command[1..].Split('"')[0] : command.Split(' ')[0];
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(installRoot)) + Path.DirectorySeparatorChar;
        if (Path.GetFullPath(exe).StartsWith(root, StringComparison.OrdinalIgnoreCase))
        {
            Registry.CurrentUser.DeleteSubKeyTree(ClassKey, throwOnMissingSubKey: false);
        }
    }
}

using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ralviria.Core.Diagnostics
{
    /// <summary>
    /// Removes private URLs, file names and user names from crash text before it is sent.
    /// </summary>
    public static class ReportScrubber
    {
        /// <summary>
        /// Matched exactly or as a parent domain, so a subdomain of an own host also keeps its
        /// route shape.
        /// </summary>
        private static readonly string[] OwnHosts = { "ralviria.com", "localhost", "127.0.0.1" };

        // Active Storage shows whole paths - a signed GET is a bearer token for an
        // attachment even when nobody logs in.
        public const string ActiveStoragePlaceholder = "[active-storage-url]";
        public const string FilePlaceholder = "[file]";
        public const string UserPlaceholder = "[user]";

        private static readonly Regex UrlInText = new(
            @"\b[a-zA-Z][a-zA-Z0-9+.-]*://[^\s""'<>`]+",
            RegexOptions.Compiled);

        private static readonly Regex ActiveStoragePath = new(
            @"/rails/active_storage/[^\s""'<>`]*",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static readonly Regex ProfileFolder = new(
            @"(?i)\b[a-z]:[\\/]+users[\\/]+[^\\/""'<>|\r\n]+",
            RegexOptions.Compiled);

        // A segment may hold spaces, but stops before whitespace that starts another path, so a
        // line naming two paths is two matches and each loses its own file name.
        private static readonly Regex WindowsPath = new(
            @"(?i)(?:\b[a-z]:|\\\\[^\\\s""']+|%USERPROFILE%)(?:[\\/](?:(?!\s+(?:[a-z]:|\\\\|%USERPROFILE%))[^\\/""'<>|\r\n])*)+",
            RegexOptions.Compiled);

        public static string? Text(string? text, string? userName = null)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            // URLs go first so path rules later do not split them; then bare storage paths, then
            // the profile folder, then file names.
            text = UrlInText.Replace(text, match => Url(match.Value));
            text = ActiveStoragePath.Replace(text, ActiveStoragePlaceholder);
            // Rewriting the profile to %USERPROFILE% before the path rule lets that rule see the
            // token as a path start.
            text = ProfileFolder.Replace(text, "%USERPROFILE%");
            text = WindowsPath.Replace(text, match => PathWithoutFileName(match.Value));

            // Only long enough to not hit every account named "Ed".
            if (userName != null && userName.Length >= 3)
                text = text.Replace(userName, UserPlaceholder, StringComparison.OrdinalIgnoreCase);

            return text;
        }

        public static string? ModulePath(string? path, string? userName = null)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            // Module paths keep their file name; only the profile folder and the user name are
            // replaced.
            path = ProfileFolder.Replace(path!, "%USERPROFILE%");
            if (userName != null && userName.Length >= 3)
                path = path.Replace(userName, UserPlaceholder, StringComparison.OrdinalIgnoreCase);
            return path;
        }

        public static string Url(string url)
        {
            if (url.Contains("/rails/active_storage/", StringComparison.OrdinalIgnoreCase))
                return ActiveStoragePlaceholder;

            var trimmed = TrimTrailingPunctuation(url, out var tail);
            if (!Uri.TryCreate(trimmed, UriKind.Absolute, out Uri? uri) || string.IsNullOrEmpty(uri.Host))
            {
                int scheme = url.IndexOf("://", StringComparison.Ordinal);
                return scheme < 0 ? "[url]" : url.Substring(0, scheme) + "://[url]";
            }

            var host = uri.Host.ToLowerInvariant();
            string origin = uri.Scheme + "://" + host + (uri.IsDefaultPort ? "" : ":" + uri.Port);

            // Only http and https on other hosts lose their whole path; own hosts and other
            // schemes keep a route shape.
            bool foreign = !IsOwnHost(host) && uri.Scheme is "http" or "https";
            if (foreign)
                return origin + (uri.AbsolutePath.Length > 1 ? "/[path]" : "") + tail;

            // Query and fragment are dropped in both branches because only the origin and path are
            // rebuilt.
            string route = uri.AbsolutePath == "/" ? "" : RouteShape(uri.AbsolutePath);
            return origin + route + tail;
        }

        /// <summary>
        /// Numeric segments become :id and opaque ones :token, e.g. "/notes/2922/share/ab12" gives
        /// "/notes/:id/share/:token"; empty segments keep the slashes.
        /// </summary>
        public static string RouteShape(string path)
        {
            var segments = path.Split('/');
            for (int i = 0; i < segments.Length; i++)
            {
                var part = segments[i];
                if (part.Length == 0)
                    continue;

                if (part.All(char.IsAsciiDigit))
                    segments[i] = ":id";
                else if (IsOpaque(part))
                    segments[i] = ":token";
            }
            return string.Join('/', segments);
        }

        private static bool IsOwnHost(string host) =>
            OwnHosts.Any(own => host == own || host.EndsWith("." + own, StringComparison.Ordinal));

        private static bool IsOpaque(string segment)
        {
            // A UUID is 36; a Rails digest is 32. A named share page is not.
            if (segment.Length >= 20)
                return true;

            // Mixed letters and digits point to an identifier rather than a route word.
            bool hasDigit = segment.Any(char.IsAsciiDigit);
            bool hasLetter = segment.Any(char.IsAsciiLetter);
            if (hasDigit && hasLetter)
                return true;

            // A route name is lowercase letters, dashes and underscores; anything else is opaque.
            return segment.Any(character =>
                !char.IsAsciiLetterLower(character) && character != '-' && character != '_');
        }

        // Punctuation ends the sentence, not the folder: "…/patterns/2922."
        private static string TrimTrailingPunctuation(string url, out string tail)
        {
            int end = url.Length;
            while (end > 0 && url[end - 1] is '.' or ',' or ')' or ']' or ';' or ':' or '!' or '?')
                end--;
            tail = url[end..];
            return url[..end];
        }

        // Keeps the folder and replaces a file name with an extension by a placeholder.
        private static string PathWithoutFileName(string path)
        {
            var bare = TrimTrailingPunctuation(path, out var tail);
            // Works on both slash kinds, since the path rule matches either separator.
            int slash = bare.LastIndexOfAny(new[] { '\\', '/' });
            if (slash < 0 || slash == bare.Length - 1)
                return path;

            string leaf = bare[(slash + 1)..];
            // A dot at the start of a leaf is a hidden folder, not an extension.
            int dot = leaf.LastIndexOf('.');
            // A leaf with no dot, or ending in one, is taken as a folder and left whole.
            if (dot <= 0 || dot == leaf.Length - 1)
                return path;
            // Trailing punctuation is put back after the placeholder so the sentence still reads.
            return bare[..(slash + 1)] + FilePlaceholder + tail;
        }
    }
}

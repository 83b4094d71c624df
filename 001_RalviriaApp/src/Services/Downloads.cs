using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using Windows.Storage.Pickers;
using WinRT.Interop;
using Ralviria.App.Contracts;
using Ralviria.Core.WebShell;

namespace Ralviria.App.Services;

/// <summary>
/// Saves a file the site served: fetched with the web session's cookies and the app's user agent,
/// written where the user picks (the prompt opens on the Downloads folder), and marked as coming
/// from the Internet. Failures are told on the window that asked.
/// </summary>
public sealed class Downloads : IDownloads
{
    private readonly IAppServices _services;

    public Downloads(IAppServices services) => _services = services;

    public async Task DownloadAsync(Uri url, IAppWindow window)
    {
        try
        {
            // The cookies go in a container scoped to their own domains, so a redirect to a signed
            // storage address elsewhere does not carry the session along.
            var jar = new CookieContainer();
            foreach (var cookie in await _services.Web.Cookies.GetCookiesAsync(url))
            {
                jar.Add(new Cookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain.Length == 0 ? url.Host : cookie.Domain));
            }
            using var http = new HttpClient(new HttpClientHandler { CookieContainer = jar });
            http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", _services.Web.UserAgent);
            using var response = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            var path = await ChooseAsync(FileName(response, url), window);
            // A cancelled prompt saves nothing and says nothing.
            if (path is null)
            {
                return;
            }
            await using (var file = File.Create(path))
            {
                await response.Content.CopyToAsync(file);
            }
            File.WriteAllText(path + MarkOfTheWeb.StreamSuffix, MarkOfTheWeb.Content(_services.Server));
        }
        catch (Exception error) when (error is HttpRequestException or TaskCanceledException or IOException
            or UnauthorizedAccessException or CookieException or COMException)
        {
            window.Toasts.Show("The download didn't finish. Please try again.", ToastKind.Alert);
        }
    }

    /// <summary>
    /// Where the file goes: the save prompt on the asking window, or straight into the Downloads
    /// folder when the name has no type to offer or the prompt cannot open (an elevated app).
    /// Null when the user cancels.
    /// </summary>
    private static async Task<string?> ChooseAsync(string name, IAppWindow window)
    {
        var extension = Path.GetExtension(name);
        if (extension.Length > 1)
        {
            try
            {
                var picker = new FileSavePicker
                {
                    SuggestedStartLocation = PickerLocationId.Downloads,
                    SuggestedFileName = Path.GetFileNameWithoutExtension(name),
                };
                picker.FileTypeChoices.Add(extension.TrimStart('.').ToUpperInvariant() + " file", [extension]);
                InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(window.Window));
                var file = await picker.PickSaveFileAsync();
                return file?.Path;
            }
            catch (COMException)
            {
            }
        }
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, name);
        // An existing file is never overwritten unasked: "name (2).ext", "name (3).ext", ….
        for (var copy = 2; File.Exists(path); copy++)
        {
            path = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(name)} ({copy}){extension}");
        }
        return path;
    }

    /// <summary>The name the server gave the file, else the last part of its address.</summary>
    private static string FileName(HttpResponseMessage response, Uri url)
    {
        var disposition = response.Content.Headers.ContentDisposition;
        var name = (disposition?.FileNameStar ?? disposition?.FileName)?.Trim('"');
        if (string.IsNullOrWhiteSpace(name))
        {
            name = Uri.UnescapeDataString(url.Segments.LastOrDefault() ?? "").Trim('/');
        }
        if (string.IsNullOrWhiteSpace(name))
        {
            name = "download";
        }
        // A name that would reach outside the chosen folder, or that Windows refuses, is made safe.
        return string.Join("_", Path.GetFileName(name).Split(Path.GetInvalidFileNameChars()));
    }
}

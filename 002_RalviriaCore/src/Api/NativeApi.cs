using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Ralviria.Core.Json;

namespace Ralviria.Core.Api;

/// <summary>
/// The client of the server's native endpoints: the lists the native screens show and the writes
/// they make. Every request carries the web view's cookies and the app's user agent; every write
/// carries the CSRF token of the answer it acts on.
/// </summary>
/// <remarks>
/// An answer of 401 means the session is gone: <see cref="SignedOut"/> is raised and the request
/// throws. Any other failure status throws <see cref="NativeApiException"/> with the message the
/// server sent. Events may be raised on any thread.
/// </remarks>
public sealed class NativeApi
{
    /// <summary>Marks the request that opened a screen, so the server counts one view of it.</summary>
    public const string PageViewHeader = "X-Page-View";
    public const string CsrfHeader = "X-CSRF-Token";

    private readonly Server _server;
    private readonly HttpClient _http;
    private readonly ICookieProvider _cookies;
    private readonly string _userAgent;
    private readonly NativeListCache _cache;
    private string? _identity;

    public NativeApi(Server server, HttpMessageHandler handler, ICookieProvider cookies, string userAgent, NativeListCache cache)
    {
        _server = server;
        _http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
        _cookies = cookies;
        _userAgent = userAgent;
        _cache = cache;
    }

    /// <summary>The server answered 401: the session is gone.</summary>
    public event EventHandler? SignedOut;

    /// <summary>A write moved, removed or reordered folders; what shows them should reload.</summary>
    public event EventHandler? FoldersOrganized;

    /// <summary>
    /// The handler the app's client runs on. The session travels in the Cookie header the cookie
    /// provider fills, so the handler keeps no cookies of its own.
    /// </summary>
    public static HttpMessageHandler CreateHandler() => new SocketsHttpHandler
    {
        UseCookies = false,
        AutomaticDecompression = DecompressionMethods.All,
        ConnectTimeout = TimeSpan.FromSeconds(15),
        PooledConnectionLifetime = TimeSpan.FromMinutes(5),
    };

    /// <summary>
    /// Reads a native answer. <paramref name="pageView"/> counts a view of the screen;
    /// <paramref name="cacheAnswer"/> keeps the answer for <see cref="CachedAsync"/>.
    /// </summary>
    public async Task<T> GetAsync<T>(
        Uri url,
        JsonTypeInfo<T> typeInfo,
        bool pageView = false,
        bool cacheAnswer = false,
        IReadOnlyDictionary<string, string>? headers = null,
        CancellationToken cancellationToken = default)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        if (pageView)
        {
            request.Headers.TryAddWithoutValidation(PageViewHeader, "1");
        }
        foreach (var (name, value) in headers ?? new Dictionary<string, string>())
        {
            request.Headers.TryAddWithoutValidation(name, value);
        }
        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
        var body = await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
        var answer = JsonSerializer.Deserialize(body, typeInfo) ?? throw new JsonException($"{url} answered null.");
        if (cacheAnswer)
        {
            await _cache.WriteAsync(url, body, cancellationToken).ConfigureAwait(false);
        }
        return answer;
    }

    /// <summary>The answer last kept for the URL, or null when none was kept or it can't be read.</summary>
    public async Task<T?> CachedAsync<T>(Uri url, JsonTypeInfo<T> typeInfo, CancellationToken cancellationToken = default)
        where T : class
    {
        if (await _cache.ReadAsync(url, cancellationToken).ConfigureAwait(false) is not { } body)
        {
            return null;
        }
        try
        {
            return JsonSerializer.Deserialize(body, typeInfo);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Counts a settled search: the search URL asked again without the preview header the typing
    /// sends, which the server counts.
    /// </summary>
    public async Task CountSearchAsync(Uri url)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        using var _ = await SendAsync(request, default).ConfigureAwait(false);
    }

    public Task ArchiveAsync(long noteId, string csrfToken) =>
        WriteAsync(HttpMethod.Post, NativeEndpoints.Note(_server, noteId, "archive"), csrfToken);

    public Task UnarchiveAsync(long noteId, string csrfToken) =>
        WriteAsync(HttpMethod.Delete, NativeEndpoints.Note(_server, noteId, "archive"), csrfToken);

    /// <summary>Moves the note to the Recycle Bin.</summary>
    public Task DeleteAsync(long noteId, string csrfToken) =>
        WriteAsync(HttpMethod.Delete, NativeEndpoints.Note(_server, noteId), csrfToken);

    /// <summary>Takes the note back out of the Recycle Bin.</summary>
    public Task RestoreAsync(long noteId, string csrfToken) =>
        WriteAsync(HttpMethod.Post, NativeEndpoints.Note(_server, noteId, "restore"), csrfToken);

    /// <summary>Does the action to the notes; the answer says which changed and, for a move, where they were.</summary>
    public Task<NativeBulkAnswer> BulkAsync(BulkAction action, IReadOnlyList<long> ids, string csrfToken, long? teamId) =>
        WriteAsync(HttpMethod.Post, NativeEndpoints.Bulk(_server), csrfToken, NativeJsonContext.Default.NativeBulkAnswer,
            new NativeWriteRequest { Action = action.Name, Ids = ids, TeamId = teamId, FolderId = action.FolderId, Prev = action.Previous });

    /// <summary>Runs a folder's write action at the URL and with the method the server gave it.</summary>
    public async Task<NativeWriteReply> RunFolderActionAsync(NativeFolderAction action, string csrfToken)
    {
        var method = new HttpMethod((action.Method ?? "POST").ToUpperInvariant());
        var reply = await WriteAsync(method, action.Url, csrfToken, NativeJsonContext.Default.NativeWriteReply).ConfigureAwait(false);
        FoldersOrganized?.Invoke(this, EventArgs.Empty);
        return reply;
    }

    /// <summary>Dismisses a dashboard nudge at the path its card named.</summary>
    public Task DismissNudgeAsync(string path, string csrfToken) =>
        WriteAsync(HttpMethod.Post, _server.Resolve(path), csrfToken);

    /// <summary>Puts the folders under <paramref name="parentId"/> (null: the top level) in the given order.</summary>
    public async Task ReorderFoldersAsync(IReadOnlyList<long> ids, long? parentId, string csrfToken, long? teamId)
    {
        await WriteAsync(HttpMethod.Post, NativeEndpoints.ReorderFolders(_server), csrfToken,
            body: new NativeWriteRequest { Ids = ids, ParentId = parentId, TeamId = teamId }).ConfigureAwait(false);
        FoldersOrganized?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Deletes folders of one tree (personal when <paramref name="teamId"/> is null).</summary>
    public async Task<NativeFolderDeleteAnswer> DeleteFoldersAsync(IReadOnlyList<long> ids, string csrfToken, long? teamId)
    {
        var answer = await WriteAsync(HttpMethod.Post, NativeEndpoints.DeleteFolders(_server), csrfToken,
            NativeJsonContext.Default.NativeFolderDeleteAnswer, new NativeWriteRequest { Ids = ids, TeamId = teamId }).ConfigureAwait(false);
        FoldersOrganized?.Invoke(this, EventArgs.Empty);
        return answer;
    }

    public Task<NativeCreatedTag> CreateTagAsync(string name, string csrfToken) =>
        WriteAsync(HttpMethod.Post, NativeEndpoints.Tags(_server), csrfToken,
            NativeJsonContext.Default.NativeCreatedTag, new NativeWriteRequest { Name = name });

    /// <summary>
    /// Who the session is, read once and kept until <see cref="ForgetSession"/>; null when the
    /// server names nobody.
    /// </summary>
    public async Task<string?> SessionIdentityAsync()
    {
        if (_identity is { } known)
        {
            return known;
        }
        var answer = await GetAsync(NativeEndpoints.Session(_server), NativeJsonContext.Default.DictionaryStringString).ConfigureAwait(false);
        return _identity = answer.GetValueOrDefault("identity");
    }

    /// <summary>Drops the identity kept, so the next read asks the server again.</summary>
    public void ForgetSession() => _identity = null;

    /// <summary>
    /// The session ended: forgets it and the lists kept on disk, then tells the server, which may
    /// already know. Only a cache that can't be emptied fails (IOException).
    /// </summary>
    public async Task SignedOutAsync()
    {
        ForgetSession();
        _cache.Clear();
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Delete, NativeEndpoints.Session(_server));
            await PrepareAsync(request, default).ConfigureAwait(false);
            using var _ = await _http.SendAsync(request).ConfigureAwait(false);
        }
        catch (Exception e) when (e is HttpRequestException or OperationCanceledException)
        {
            // The session is over here whether or not the server heard of it.
        }
    }

    private Task WriteAsync(HttpMethod method, Uri url, string csrfToken, NativeWriteRequest? body = null) =>
        WriteAsync<NativeWriteReply>(method, url, csrfToken, null, body);

    private async Task<T> WriteAsync<T>(HttpMethod method, Uri url, string csrfToken, JsonTypeInfo<T>? answerType, NativeWriteRequest? body = null)
    {
        using var request = new HttpRequestMessage(method, url);
        request.Headers.TryAddWithoutValidation(CsrfHeader, csrfToken);
        if (body is not null)
        {
            request.Content = JsonContent.Create(body, NativeJsonContext.Default.NativeWriteRequest);
        }
        using var response = await SendAsync(request, default).ConfigureAwait(false);
        if (answerType is null)
        {
            return default!;
        }
        return await response.Content.ReadFromJsonAsync(answerType).ConfigureAwait(false)
            ?? throw new JsonException($"{url} answered null.");
    }

    private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        await PrepareAsync(request, cancellationToken).ConfigureAwait(false);
        var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
        {
            return response;
        }
        using (response)
        {
            var status = (int)response.StatusCode;
            string? message = null;
            try
            {
                message = (await response.Content.ReadFromJsonAsync(NativeJsonContext.Default.NativeErrorBody, cancellationToken).ConfigureAwait(false))?.Error;
            }
            catch (Exception e) when (e is JsonException or NotSupportedException)
            {
                // Not a JSON error body: the status alone tells.
            }
            if (status == 401)
            {
                SignedOut?.Invoke(this, EventArgs.Empty);
            }
            throw new NativeApiException(status, message);
        }
    }

    private async Task PrepareAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        request.Headers.TryAddWithoutValidation("User-Agent", _userAgent);
        request.Headers.Accept.ParseAdd("application/json");
        var cookies = await _cookies.GetCookiesAsync(request.RequestUri!, cancellationToken).ConfigureAwait(false);
        if (cookies.Count > 0)
        {
            request.Headers.TryAddWithoutValidation("Cookie", string.Join("; ", cookies.Select(c => $"{c.Name}={c.Value}")));
        }
    }
}

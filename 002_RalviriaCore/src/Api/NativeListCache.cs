using System.Security.Cryptography;
using System.Text;

namespace Ralviria.Core.Api;

/// <summary>
/// First pages of the native lists, kept on disk so a list opens with its last answer while the
/// fresh one loads. One file per request URL under <c>folder</c>; sign-out empties it.
/// </summary>
public sealed class NativeListCache(string folder)
{
    /// <summary>The answer last kept for the URL, or null when there is none or it can't be read.</summary>
    public async Task<byte[]?> ReadAsync(Uri url, CancellationToken cancellationToken = default)
    {
        try
        {
            return await File.ReadAllBytesAsync(PathFor(url), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>Keeps the answer for the URL. A cache that can't be written is no failure of the load.</summary>
    public async Task WriteAsync(Uri url, byte[] answer, CancellationToken cancellationToken = default)
    {
        try
        {
            Directory.CreateDirectory(folder);
            await File.WriteAllBytesAsync(PathFor(url), answer, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // The next load writes it again; a half-written answer reads as none (CachedAsync).
        }
    }

    /// <summary>Forgets every kept answer: they belong to the session that ended.</summary>
    public void Clear()
    {
        if (!Directory.Exists(folder))
        {
            return;
        }
        foreach (var file in Directory.EnumerateFiles(folder, "*.json"))
        {
            File.Delete(file);
        }
    }

    private string PathFor(Uri url) =>
        Path.Combine(folder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url.AbsoluteUri))) + ".json");
}

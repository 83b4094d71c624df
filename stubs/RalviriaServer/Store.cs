// A stand-in for the Ralviria web server, not the server itself: the notes, folders, tags and
// sessions it serves live in memory, seeded with a little sample data, and are gone when it stops.
using System.Globalization;
using Ralviria.Core.Json;

namespace Ralviria.StandIn;

public sealed class Note
{
    public long Id;
    public string Title = "";
    public string Body = "";
    /// <summary>Null: the Inbox.</summary>
    public long? FolderId;
    public long? TeamId;
    public List<string> Tags = [];
    public bool Favorited, Archived, Deleted;
    public DateTimeOffset CreatedAt, UpdatedAt;
    public bool Active => !Archived && !Deleted;
}

public sealed class Folder
{
    public long Id;
    public string Name = "";
    public string? Emoji, Description;
    public long? ParentId, TeamId;
    public int Position;
    /// <summary>Set for a folder someone else shares with the user; such a folder is in no tree of hers.</summary>
    public string? Owner;
}

public sealed class Session
{
    public string Id = "", Csrf = "";
    public bool SignedIn;
    /// <summary>The notice the next page shows, once.</summary>
    public string? Flash;
    public bool FlashAlert;
}

/// <summary>Everything the stand-in knows, and the native answers built from it.</summary>
public sealed class Store
{
    public const int PageSize = 10;
    public const string Email = "ada@example.com", Password = "ralviria", UserName = "Ada Lovelace";
    public const string TeamName = "Engine Works";
    public const long TeamId = 1;

    public List<Note> Notes { get; } = [];
    public List<Folder> Folders { get; } = [];
    public List<(long Id, string Name)> Tags { get; } = [];
    public Dictionary<string, Session> Sessions { get; } = [];
    /// <summary>Sign-in handoffs waiting for their exchange: token → challenge.</summary>
    public Dictionary<string, string> Handoffs { get; } = [];
    public HashSet<string> Dismissed { get; } = [];
    public string Instructions { get; set; } = "Keep summaries to one line.";
    /// <summary>When the export of all notes was asked for; null before.</summary>
    public DateTimeOffset? ExportStarted { get; set; }
    /// <summary>The address this request came to; answers carry absolute links under it.</summary>
    public Uri Root { get; set; } = new("http://127.0.0.1/");
    private long _next = 100;

    public long NextId() => ++_next;

    public static Store Seeded()
    {
        var store = new Store();
        var start = new DateTimeOffset(2025, 1, 6, 9, 0, 0, TimeSpan.Zero);
        void Folder(long id, string name, string? emoji, long? parent = null, long? team = null, string? owner = null) =>
            store.Folders.Add(new Folder { Id = id, Name = name, Emoji = emoji, ParentId = parent, TeamId = team, Owner = owner,
                Position = store.Folders.Count, Description = $"Notes about {name.ToLowerInvariant()}." });
        Folder(1, "Projects", "🗂️");
        Folder(2, "Engine", "⚙️", parent: 1);
        Folder(3, "Letters", "✉️", parent: 1);
        Folder(4, "Reading", "📚");
        Folder(5, "Recipes", "🍞");
        Folder(6, "Handbook", "📘", team: TeamId);
        Folder(7, "Meetings", "🗓️", team: TeamId);
        Folder(8, "Difference Engine drafts", "📐", owner: "Charles Babbage");
        store.Tags.AddRange([(1, "idea"), (2, "todo"), (3, "math")]);
        var hour = 0;
        void Add(string title, string body, long? folder = null, long? team = null, bool favorite = false, params string[] tags) =>
            store.Notes.Add(new Note { Id = store.Notes.Count + 1, Title = title, Body = body, FolderId = folder, TeamId = team,
                Favorited = favorite, Tags = [.. tags], CreatedAt = start.AddHours(hour), UpdatedAt = start.AddHours(hour++) });
        string[] inbox = ["Bernoulli numbers", "Call the instrument maker", "Loom cards", "Tea with Mary", "Punched cards cost",
            "Lecture in Turin", "Horse riding", "Menabrea's paper", "Notes A to G", "Algebra of operations",
            "Music by machine", "Garden plans"];
        foreach (var title in inbox)
        {
            Add(title, $"{title}: a thought to file later.", tags: title.Contains("numbers") || title.Contains("Algebra") ? ["math"] : []);
        }
        Add("Engine overview", "The engine weaves algebraic patterns as the loom weaves flowers.", folder: 2, favorite: true, tags: "idea");
        Add("Mill and store", "The mill computes; the store holds 1000 numbers. See /notes/13 for the overview.", folder: 2, tags: "math");
        Add("Letter to Babbage", "Dear Babbage, about Note G and /notes/13.", folder: 3, tags: "todo");
        Add("Lady Byron's library", "Somerville, Euclid, De Morgan.", folder: 4, favorite: true);
        Add("Seed cake", "Flour, butter, caraway.", folder: 5);
        Add("Welcome to the team", "Where things are, and who to ask.", folder: 6, team: TeamId);
        Add("Monday meeting", "Agenda: gears, budget, the Turin trip.", folder: 7, team: TeamId, tags: "todo");
        Add("Team inbox item", "Someone should sort this.", team: TeamId);
        store.Notes[0].Archived = true;
        return store;
    }

    public Uri Url(string path) => new(Root, path.TrimStart('/'));

    public Folder? FolderById(long id) => Folders.Find(folder => folder.Id == id);

    public IEnumerable<Folder> ChildrenOf(long? parent, long? team) =>
        Folders.Where(f => f.ParentId == parent && f.TeamId == team && f.Owner is null).OrderBy(f => f.Position);

    public IEnumerable<Folder> Shared => Folders.Where(f => f.Owner is not null);

    public IEnumerable<Note> ActiveIn(long? folder, long? team) =>
        Notes.Where(n => n.Active && n.FolderId == folder && n.TeamId == team);

    public string NotePath(Note note) =>
        note.TeamId is { } team ? $"teams/{team}/notes/{note.Id}" : $"notes/{note.Id}";

    public NativeNote Native(Note note, string? snippet = null) => new()
    {
        Id = note.Id,
        Title = note.Title,
        Url = Url(NotePath(note)),
        LinkUrl = Url(NotePath(note)),
        UpdatedAt = note.UpdatedAt,
        CreatedAt = note.CreatedAt,
        Favorited = note.Favorited,
        Summary = note.Body.Split('\n')[0],
        Snippet = snippet,
        TeamId = note.TeamId,
        TeamName = note.TeamId is null ? null : TeamName,
        ContainerId = note.FolderId,
        Location = note.FolderId is { } id ? FolderById(id)?.Name : "Inbox",
        Author = UserName,
        Tags = note.Tags,
        // A team's notes are filed through the team's own bulk writes, not from a list's selection.
        Filable = note.Active && note.TeamId is null,
    };

    /// <summary>The Folders list's export banner: running for five seconds after it was asked for, then ready.</summary>
    public NativeBanner? Export() => ExportStarted is not { } started ? null
        : DateTimeOffset.UtcNow - started < TimeSpan.FromSeconds(5)
            ? new NativeBanner { Text = "Exporting your notes…", State = "pending" }
            : new NativeBanner { Text = "Your export is ready.", State = "ready", DownloadUrl = Url("exports/1/download") };

    public NativeFolderRow Row(Folder folder) => new()
    {
        Id = folder.Id,
        Name = folder.Name,
        Url = Url($"containers/{folder.Id}"),
        Emoji = folder.Emoji,
        Description = folder.Description,
        NotesCount = ActiveIn(folder.Id, folder.TeamId).Count(),
        Owner = folder.Owner,
    };

    public NativeBrowseFolder BrowseFolder(Folder folder) => new()
    {
        Id = folder.Id,
        Name = folder.Name,
        Url = Url($"containers/{folder.Id}"),
        Emoji = folder.Emoji,
        NotesCount = ActiveIn(folder.Id, folder.TeamId).Count(),
        Owner = folder.Owner,
        Deletable = folder.Owner is null,
        Children = [.. ChildrenOf(folder.Id, folder.TeamId).Select(BrowseFolder)],
    };

    /// <summary>The folders of one tree, depth first, each with its depth.</summary>
    public IEnumerable<(Folder Folder, int Depth)> Tree(long? team, long? parent = null, int depth = 0) =>
        ChildrenOf(parent, team).SelectMany(f => Tree(team, f.Id, depth + 1).Prepend((f, depth)));

    /// <summary>
    /// One answer of a paged list: <c>page</c> is the first page asked for, <c>pages</c> how many
    /// (at most ten); the answer's page is the last one it holds.
    /// </summary>
    public T Paged<T>(T answer, IEnumerable<Note> notes, IQueryCollection query, string csrf, Func<Note, string?>? snippet = null)
        where T : NativeNotePage
    {
        var sort = query["sort"].ToString() is "oldest" or "title" or "title_desc" ? query["sort"].ToString() : "recent";
        var sorted = (sort switch
        {
            "oldest" => notes.OrderBy(n => n.UpdatedAt).ThenBy(n => n.Id),
            "title" => notes.OrderBy(n => n.Title, StringComparer.OrdinalIgnoreCase),
            "title_desc" => notes.OrderByDescending(n => n.Title, StringComparer.OrdinalIgnoreCase),
            _ => notes.OrderByDescending(n => n.UpdatedAt).ThenByDescending(n => n.Id),
        }).ToList();
        var page = Math.Max(Number(query["page"]) ?? 1, 1);
        var pages = Math.Clamp(Number(query["pages"]) ?? 1, 1, 10);
        var last = page + pages - 1;
        answer.Sort = sort;
        answer.Page = last;
        answer.HasMore = sorted.Count > last * PageSize;
        answer.Total = sorted.Count;
        answer.CsrfToken = csrf;
        answer.Notes = [.. sorted.Skip((page - 1) * PageSize).Take(pages * PageSize).Select(n => Native(n, snippet?.Invoke(n)))];
        return answer;
    }

    public static int? Number(string? text) =>
        int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : null;

    /// <summary>The text around the first match, the match marked <c>**…**</c>; null when the body holds none.</summary>
    public static string? Snippet(string text, string query)
    {
        var at = text.IndexOf(query, StringComparison.OrdinalIgnoreCase);
        if (at < 0)
        {
            return null;
        }
        var from = Math.Max(at - 30, 0);
        var to = Math.Min(at + query.Length + 30, text.Length);
        return $"{(from > 0 ? "…" : "")}{text[from..at]}**{text.Substring(at, query.Length)}**{text[(at + query.Length)..to]}{(to < text.Length ? "…" : "")}";
    }
}

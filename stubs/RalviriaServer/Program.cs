// A stand-in for the Ralviria web server, not the server itself: a small ASP.NET Core app that
// answers every native endpoint the app's NativeApi calls, with the Core's own wire shapes, from
// the in-memory Store. Start it with `dotnet run --project stubs/RalviriaServer -- --urls
// http://127.0.0.1:5000` and point the App at it with RALVIRIA_BASE_URL=http://127.0.0.1:5000.
using System.Security.Cryptography;
using Ralviria.Core.Api;
using Ralviria.Core.Json;

namespace Ralviria.StandIn;

public static class StandInServer
{
    public const string SessionCookie = "_ralviria_session";

    public static void Main(string[] args) => Build(args).Run();

    /// <summary>The stand-in, not started yet; <c>--urls</c> on the command line sets its address.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var store = Store.Seeded();
        // One request at a time: the store is plain lists.
        var gate = new SemaphoreSlim(1, 1);

        app.Use(async (context, next) =>
        {
            await gate.WaitAsync();
            try
            {
                store.Root = new Uri($"{context.Request.Scheme}://{context.Request.Host}/");
                var session = store.Sessions.GetValueOrDefault(context.Request.Cookies[SessionCookie] ?? "");
                context.Items[nameof(Session)] = session;
                var path = context.Request.Path.Value ?? "/";
                if (path.StartsWith("/native/", StringComparison.Ordinal) && path != "/native/path_configuration.json")
                {
                    if (session is not { SignedIn: true })
                    {
                        await Error(401, "Sign in to continue.").ExecuteAsync(context);
                        return;
                    }
                    if (!HttpMethods.IsGet(context.Request.Method) && context.Request.Headers[NativeApi.CsrfHeader] != session.Csrf)
                    {
                        await Error(422, "This page is out of date. Reload it and try again.").ExecuteAsync(context);
                        return;
                    }
                }
                await next();
            }
            finally
            {
                gate.Release();
            }
        });

        MapNative(app, store);
        Pages.Map(app, store);
        return app;
    }

    /// <summary>The signed-in session of the request (the middleware has let only those through to /native/).</summary>
    public static Session SessionOf(HttpContext context) => (Session)context.Items[nameof(Session)]!;

    public static IResult Error(int status, string message) =>
        Results.Json(new NativeErrorBody { Error = message }, NativeJsonContext.Default.NativeErrorBody, statusCode: status);

    /// <summary>A new session, its cookie set on the answer.</summary>
    public static Session StartSession(HttpContext context, Store store)
    {
        var session = new Session { Id = Token(), Csrf = Token() };
        store.Sessions[session.Id] = session;
        context.Response.Cookies.Append(SessionCookie, session.Id, new CookieOptions { HttpOnly = true, SameSite = SameSiteMode.Lax, Path = "/" });
        context.Items[nameof(Session)] = session;
        return session;
    }

    public static string Token() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    private static void MapNative(WebApplication app, Store store)
    {
        var json = NativeJsonContext.Default;
        static async Task<NativeWriteRequest> Body(HttpContext context) =>
            await context.Request.ReadFromJsonAsync(NativeJsonContext.Default.NativeWriteRequest) ?? new();
        string Csrf(HttpContext context) => SessionOf(context).Csrf;
        IEnumerable<Note> Recent(IEnumerable<Note> notes) => notes.OrderByDescending(n => n.UpdatedAt).Take(5);

        app.MapGet("/native/path_configuration.json", () =>
            Results.Stream(typeof(Ralviria.Core.Server).Assembly.GetManifestResourceStream("BuiltInPathConfiguration.json")!, "application/json"));

        app.MapGet("/native/session", () => Results.Json(new Dictionary<string, string> { ["identity"] = $"1:{Store.Email}" }, json.DictionaryStringString));
        app.MapDelete("/native/session", (HttpContext context) =>
        {
            store.Sessions.Remove(SessionOf(context).Id);
            return Results.Json(new NativeWriteReply { Notice = "Signed out." }, json.NativeWriteReply);
        });

        app.MapGet("/native/dashboard", (HttpContext context) => Results.Json(new NativeDashboardResponse
        {
            CsrfToken = Csrf(context),
            Card = store.Dismissed.Contains("capture") ? null : new NativeNudgeCard
            {
                Key = "capture", Title = "Capture by email", Symbol = "tray",
                Body = "Forward an email to your capture address and it lands in your Inbox.",
                CtaLabel = "Show my address", CtaUrl = store.Url("notes/capture"), DismissPath = "/native/nudges/capture/dismiss",
            },
            PlanMeter = new NativePlanMeter { Used = store.Notes.Count(n => !n.Deleted), Limit = 100, Label = "notes", Url = store.Url("settings") },
            InboxCount = store.ActiveIn(null, null).Count(),
            Folders = [.. store.ChildrenOf(null, null).Select(store.Row)],
            Teams = [new NativeDashboardTeam
            {
                Name = Store.TeamName, Url = store.Url($"teams/{Store.TeamId}"), NewNoteUrl = store.Url($"teams/{Store.TeamId}/notes/new"),
                Folders = [.. store.ChildrenOf(null, Store.TeamId).Select(store.Row)],
                Notes = [.. Recent(store.Notes.Where(n => n.Active && n.TeamId == Store.TeamId)).Select(n => store.Native(n))],
            }],
            Favorites = [.. Recent(store.Notes.Where(n => n.Active && n.Favorited)).Select(n => store.Native(n))],
            Recent = [.. Recent(store.Notes.Where(n => n.Active && n.TeamId is null)).Select(n => store.Native(n))],
        }, json.NativeDashboardResponse));

        app.MapPost("/native/nudges/{key}/dismiss", (string key) =>
        {
            store.Dismissed.Add(key);
            return Results.Json(new NativeWriteReply(), json.NativeWriteReply);
        });

        NativeTag Tag((long Id, string Name) tag) => new()
        {
            Id = tag.Id, Name = tag.Name, Url = store.Url($"tags/{tag.Id}"),
            NotesCount = store.Notes.Count(n => n.Active && n.Tags.Contains(tag.Name)),
        };
        app.MapGet("/native/tags", (HttpContext context) => Results.Json(
            new NativeTagsResponse { Tags = [.. store.Tags.OrderBy(t => t.Name).Select(Tag)], CsrfToken = Csrf(context) }, json.NativeTagsResponse));
        app.MapPost("/native/tags", async (HttpContext context) =>
        {
            var name = (await Body(context)).Name?.Trim().TrimStart('#') ?? "";
            if (name.Length == 0 || store.Tags.Any(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                return Error(422, name.Length == 0 ? "A tag needs a name." : $"There is a tag called “{name}” already.");
            }
            var tag = (store.NextId(), name);
            store.Tags.Add(tag);
            return Results.Json(new NativeCreatedTag { Id = tag.Item1, Name = name, Url = store.Url($"tags/{tag.Item1}") }, json.NativeCreatedTag);
        });

        IResult List(HttpContext context, NativeListResponse answer, IEnumerable<Note> notes) =>
            Results.Json(store.Paged(answer, notes, context.Request.Query, Csrf(context)), json.NativeListResponse);
        app.MapGet("/native/inbox", (HttpContext context) =>
            List(context, new() { Title = "Inbox", NewNoteUrl = store.Url("notes/new"), CaptureAddress = "ada+capture@example.com" }, store.ActiveIn(null, null)));
        app.MapGet("/native/favorites", (HttpContext context) =>
            List(context, new() { Title = "Favorites" }, store.Notes.Where(n => n.Active && n.Favorited)));
        app.MapGet("/native/folders", (HttpContext context) => List(context, new()
        {
            Title = "Folders", NewNoteUrl = store.Url("notes/new"),
            Children = [.. store.ChildrenOf(null, null).Select(store.Row)],
            Shared = [.. store.Shared.Select(store.Row)],
            Export = store.Export(),
        }, []));
        app.MapGet("/native/folders/{id:long}", (HttpContext context, long id) =>
        {
            if (store.FolderById(id) is not { } folder)
            {
                return Error(404, "That folder doesn't exist.");
            }
            var crumbs = new List<NativeCrumb>();
            for (var up = folder.ParentId is { } p ? store.FolderById(p) : null; up is not null; up = up.ParentId is { } q ? store.FolderById(q) : null)
            {
                crumbs.Insert(0, new NativeCrumb { Name = up.Name, Url = store.Url($"containers/{up.Id}") });
            }
            var own = folder.Owner is null;
            var link = store.Url($"containers/{id}");
            return List(context, new()
            {
                Title = folder.Name,
                NewNoteUrl = own ? store.Url($"{(folder.TeamId is { } t ? $"teams/{t}/" : "")}notes/new?container_id={id}") : null,
                Folder = new NativeFolderHeader
                {
                    Description = folder.Description, Crumbs = crumbs, Shared = !own, CanShare = own, LinkUrl = link,
                    Instructions = new NativeInstructions
                    {
                        Layers = [new NativeInstructionLayer { Label = "Everywhere", Body = store.Instructions, EditUrl = store.Url("ai/instructions/edit") }],
                        EditUrl = store.Url($"containers/{id}/edit#llm-instructions"),
                    },
                    Actions = own
                        ? [new NativeFolderAction { Title = "Edit folder", Kind = "open", Icon = "edit", Url = store.Url($"containers/{id}/edit") },
                           new NativeFolderAction { Title = "Copy link", Kind = "copy", Icon = "link", Url = link },
                           new NativeFolderAction { Title = "Delete folder", Kind = "write", Icon = "delete", Method = "delete", After = "back",
                               Url = store.Url($"native/folders/{id}"), Confirm = $"Delete “{folder.Name}”? Its notes go to the Inbox." }]
                        : [new NativeFolderAction { Title = "Copy link", Kind = "copy", Icon = "link", Url = link }],
                },
                Children = [.. store.ChildrenOf(id, folder.TeamId).Select(store.Row)],
                Details = [own ? (folder.TeamId is null ? "Personal" : Store.TeamName) : $"Shared by {folder.Owner}"],
            }, store.ActiveIn(id, folder.TeamId));
        });
        app.MapGet("/native/tags/{id:long}", (HttpContext context, long id) =>
            store.Tags.FindIndex(t => t.Id == id) is var at && at < 0
                ? Error(404, "That tag doesn't exist.")
                : List(context, new() { Title = "#" + store.Tags[at].Name }, store.Notes.Where(n => n.Active && n.Tags.Contains(store.Tags[at].Name))));

        app.MapGet("/native/search", (HttpContext context) =>
        {
            var query = context.Request.Query;
            var text = query["q"].ToString().Trim();
            var scope = query["scope"].ToString() is "titles" or "archived" ? query["scope"].ToString() : "all";
            var pool = scope == "archived" ? store.Notes.Where(n => n.Archived && !n.Deleted) : store.Notes.Where(n => n.Active);
            var found = text.Length == 0 ? [] : pool.Where(n => n.Title.Contains(text, StringComparison.OrdinalIgnoreCase)
                || (scope != "titles" && n.Body.Contains(text, StringComparison.OrdinalIgnoreCase)));
            var answer = new NativeSearchResponse
            {
                Title = "Search", Query = text, Scope = scope,
                Scopes = [new() { Label = "Everything", Value = "all" }, new() { Label = "Titles", Value = "titles" }, new() { Label = "Archived", Value = "archived" }],
            };
            return Results.Json(store.Paged(answer, found, query, Csrf(context),
                n => Store.Snippet(n.Body, text) ?? Store.Snippet(n.Title, text)), json.NativeSearchResponse);
        });

        IResult Change(long id, Func<Note, bool> applies, Action<Note> change, string notice)
        {
            if (store.Notes.Find(n => n.Id == id) is not { } note)
            {
                return Error(404, "That note doesn't exist.");
            }
            if (!applies(note))
            {
                return Error(422, "That note has changed since. Reload and try again.");
            }
            change(note);
            return Results.Json(new NativeWriteReply { Notice = notice }, json.NativeWriteReply);
        }
        app.MapPost("/native/notes/{id:long}/archive", (long id) => Change(id, n => n.Active, n => n.Archived = true, "Archived."));
        app.MapDelete("/native/notes/{id:long}/archive", (long id) => Change(id, n => n.Archived, n => n.Archived = false, "Taken out of the Archive."));
        app.MapDelete("/native/notes/{id:long}", (long id) => Change(id, n => !n.Deleted, n => n.Deleted = true, "Moved to the Recycle Bin."));
        app.MapPost("/native/notes/{id:long}/restore", (long id) => Change(id, n => n.Deleted, n => n.Deleted = false, "Restored."));

        app.MapPost("/native/notes/bulk", async (HttpContext context) =>
        {
            var body = await Body(context);
            var notes = store.Notes.Where(n => (body.Ids ?? []).Contains(n.Id) && n.TeamId == body.TeamId).ToList();
            var answer = new NativeBulkAnswer();
            List<long> Apply(Func<Note, bool> applies, Action<Note> change)
            {
                var changed = notes.Where(applies).ToList();
                changed.ForEach(change);
                return [.. changed.Select(n => n.Id)];
            }
            switch (body.Action)
            {
                case "archive": answer.Ids = Apply(n => n.Active, n => n.Archived = true); break;
                case "unarchive": answer.Ids = Apply(n => n.Archived, n => n.Archived = false); break;
                case "destroy": answer.Ids = Apply(n => !n.Deleted, n => n.Deleted = true); break;
                case "restore": answer.Ids = Apply(n => n.Deleted, n => n.Deleted = false); break;
                case "move":
                    var into = body.FolderId is { } target ? store.FolderById(target) : null;
                    if (body.FolderId is not null && (into is not { Owner: null } || into.TeamId != body.TeamId))
                    {
                        return Error(422, "Those notes can't go into that folder.");
                    }
                    answer.Prev = [.. notes.Where(n => n.FolderId != body.FolderId).Select(n => new NativeMovePrevious { NoteId = n.Id, ContainerId = n.FolderId })];
                    answer.Ids = Apply(n => n.FolderId != body.FolderId, n => n.FolderId = body.FolderId);
                    // Notes that link to a moved note may want their links looked at.
                    answer.Referrers = [.. store.Notes.Where(r => r.Active && !answer.Ids.Contains(r.Id)).Select(r => new NativeReferrer
                    {
                        Id = r.Id, Title = r.Title, Url = store.Url(store.NotePath(r)),
                        References = [.. notes.Where(n => answer.Ids.Contains(n.Id) && r.Body.Contains($"/{store.NotePath(n)}")).Select(n => n.Title)],
                    }).Where(r => r.References.Count > 0)];
                    break;
                case "revert_move":
                    var previous = (body.Prev ?? []).ToDictionary(p => p.NoteId, p => p.ContainerId);
                    answer.Ids = Apply(n => previous.TryGetValue(n.Id, out var was) && n.FolderId != was, n => n.FolderId = previous[n.Id]);
                    break;
                default:
                    return Error(422, $"“{body.Action}” is no bulk action.");
            }
            return Results.Json(answer, json.NativeBulkAnswer);
        });

        app.MapGet("/native/folder_options", (HttpContext context) =>
        {
            long? team = Store.Number(context.Request.Query["team_id"]);
            return Results.Json(new NativeFolderOptionsResponse
            {
                Folders = [new NativeFolderOption { Name = team is null ? "Inbox" : Store.TeamName, Depth = 0 },
                    .. store.Tree(team, depth: 1).Select(t => new NativeFolderOption { Id = t.Folder.Id, Name = t.Folder.Name, Depth = t.Depth, Emoji = t.Folder.Emoji })],
            }, json.NativeFolderOptionsResponse);
        });

        app.MapGet("/native/browse", (HttpContext context) => Results.Json(new NativeBrowseResponse
        {
            Personal = [.. store.ChildrenOf(null, null).Select(store.BrowseFolder)],
            Shared = [.. store.Shared.Select(store.BrowseFolder)],
            TagsCount = store.Tags.Count,
            InboxCount = store.ActiveIn(null, null).Count(),
            InstructionsCustomized = true,
            Teams = [new NativeBrowseTeam
            {
                Id = Store.TeamId, Name = Store.TeamName, Url = store.Url($"teams/{Store.TeamId}"), CanReorder = true,
                Folders = [.. store.ChildrenOf(null, Store.TeamId).Select(store.BrowseFolder)],
            }],
            CsrfToken = Csrf(context),
        }, json.NativeBrowseResponse));

        app.MapPost("/native/folders/reorder", async (HttpContext context) =>
        {
            var body = await Body(context);
            var ids = body.Ids ?? [];
            var level = store.ChildrenOf(body.ParentId, body.TeamId).Select(f => f.Id).Order();
            if (!level.SequenceEqual(ids.Order()))
            {
                return Error(422, "Those folders have changed since. Reload and try again.");
            }
            for (var i = 0; i < ids.Count; i++)
            {
                store.FolderById(ids[i])!.Position = i;
            }
            return Results.Json(new NativeWriteReply { Notice = "Folders reordered." }, json.NativeWriteReply);
        });

        // A deleted folder's subfolders go with it; their notes go to the Inbox of the tree.
        void Delete(Folder folder)
        {
            foreach (var child in store.ChildrenOf(folder.Id, folder.TeamId).ToList())
            {
                Delete(child);
            }
            store.Notes.Where(n => n.FolderId == folder.Id).ToList().ForEach(n => n.FolderId = null);
            store.Folders.Remove(folder);
        }
        app.MapPost("/native/folders/delete", async (HttpContext context) =>
        {
            var body = await Body(context);
            var folders = store.Folders.Where(f => (body.Ids ?? []).Contains(f.Id) && f.Owner is null && f.TeamId == body.TeamId).ToList();
            folders.ForEach(Delete);
            return Results.Json(folders.Count == 0
                ? new NativeFolderDeleteAnswer { Error = "Those folders can't be deleted." }
                : new NativeFolderDeleteAnswer { Deleted = folders.Count, Notice = folders.Count == 1 ? $"Deleted “{folders[0].Name}”." : $"Deleted {folders.Count} folders." },
                json.NativeFolderDeleteAnswer);
        });
        app.MapDelete("/native/folders/{id:long}", (long id) =>
        {
            if (store.FolderById(id) is not { Owner: null } folder)
            {
                return Error(404, "That folder can't be deleted.");
            }
            Delete(folder);
            return Results.Json(new NativeWriteReply { Notice = $"Deleted “{folder.Name}”. Its notes are in the Inbox." }, json.NativeWriteReply);
        });
    }
}

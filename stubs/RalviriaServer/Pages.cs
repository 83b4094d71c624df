// A stand-in for the Ralviria web server, not the server itself: plain HTML pages for the paths the
// app routes to, the sign-in page and the OAuth handoff. A page after a form post carries the
// flash notice in <meta name="ralviria-flash"> and in its body.
using System.Net;
using Ralviria.Core;
using Ralviria.Core.Auth;

namespace Ralviria.StandIn;

public static class Pages
{
    public static void Map(WebApplication app, Store store)
    {
        static string E(string? text) => WebUtility.HtmlEncode(text ?? "");
        Session? SessionOf(HttpContext context) => context.Items[nameof(Session)] as Session;

        // One page: the layout, the flash the last form left (shown once) and, where a new note
        // can be made, where it is made.
        IResult Page(HttpContext context, string title, string body, string? newNote = null, int status = 200)
        {
            var session = SessionOf(context);
            var (flash, shown) = session?.Flash is { } notice
                ? ($"<meta name=\"ralviria-flash\" content=\"{E(notice)}\"{(session.FlashAlert ? " data-kind=\"alert\"" : "")}>",
                    $"<p role=\"{(session.FlashAlert ? "alert" : "status")}\">{E(notice)}</p>")
                : ("", "");
            if (session is not null)
            {
                session.Flash = null;
            }
            var meta = newNote is null ? "" : $"<meta name=\"ralviria-new-note\" content=\"{E(newNote)}\">";
            var nav = session is { SignedIn: true }
                ? "<nav><a href=\"/dashboard\">Dashboard</a> · <a href=\"/notes/inbox\">Inbox</a> · <a href=\"/containers\">Folders</a> · <a href=\"/tags\">Tags</a> · <a href=\"/notes/search\">Search</a> · <a href=\"/settings\">Settings</a></nav>"
                : "";
            // The page's side of the app's bridge, as a page's bridge library speaks it: once the
            // app's adapter joins, every page tells it (auth/connect) whether someone is signed in.
            var auth = $$"""
                <script>
                window.HotwireNative = { web: { receive: function () {}, setAdapter: function (adapter) {
                  if (adapter.supportsComponent("auth")) adapter.receive({ id: "1", component: "auth", event: "connect",
                    data: { authenticated: {{(session is { SignedIn: true } ? "true" : "false")}}, location: location.href } });
                } } };
                document.dispatchEvent(new Event("web-bridge:ready"));
                </script>
                """;
            return Results.Content($"""
                <!DOCTYPE html>
                <html lang="en"><head><meta charset="utf-8"><title>{E(title)} · Ralviria (stand-in)</title>{flash}{meta}</head>
                <body>{nav}<h1>{E(title)}</h1>{shown}{body}{auth}</body></html>
                """, "text/html; charset=utf-8", statusCode: status);
        }

        // Pages for the signed-in only; anyone else is sent to sign in.
        void Get(string pattern, Func<HttpContext, IResult> page) =>
            app.MapGet(pattern, (HttpContext context) =>
                SessionOf(context) is { SignedIn: true } ? page(context) : Results.Redirect("/session/new"));

        // A form post: checked against the session's token, then sent on with a flash.
        void Post(string pattern, Func<HttpContext, IFormCollection, Session, string> act, string flash) =>
            app.MapPost(pattern, async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                if (SessionOf(context) is not { SignedIn: true } session || form["authenticity_token"] != session.Csrf)
                {
                    return Results.Redirect("/session/new");
                }
                var to = act(context, form, session);
                session.Flash = flash;
                return Results.Redirect(to);
            });

        string Form(HttpContext context, string action, string fields, string button) =>
            $"<form method=\"post\" action=\"{E(action)}\"><input type=\"hidden\" name=\"authenticity_token\" value=\"{SessionOf(context)!.Csrf}\">{fields}<button>{E(button)}</button></form>";

        string Notes(IEnumerable<Note> notes) =>
            "<ul>" + string.Concat(notes.Select(n => $"<li><a href=\"/{store.NotePath(n)}\">{E(n.Title)}</a></li>")) + "</ul>";

        string Folders(IEnumerable<Folder> folders) =>
            "<ul>" + string.Concat(folders.Select(f => $"<li><a href=\"/containers/{f.Id}\">{E(f.Emoji)} {E(f.Name)}</a></li>")) + "</ul>";

        // Signing in.
        app.MapGet("/session/new", (HttpContext context) =>
        {
            var session = SessionOf(context) ?? StandInServer.StartSession(context, store);
            if (session.SignedIn)
            {
                return Results.Redirect("/dashboard");
            }
            return Page(context, "Sign in", $"""
                <p>This is the stand-in server. Sign in as {E(Store.Email)} with the password “{E(Store.Password)}”.</p>
                <form method="post" action="/session"><input type="hidden" name="authenticity_token" value="{session.Csrf}">
                <label>Email <input name="email" type="email" value="{E(Store.Email)}"></label>
                <label>Password <input name="password" type="password"></label><button>Sign in</button></form>
                <p><a href="/native_oauth/start?platform=windows">Sign in with the stand-in provider</a></p>
                """);
        });
        app.MapPost("/session", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            var session = SessionOf(context) ?? StandInServer.StartSession(context, store);
            if (form["email"] != Store.Email || form["password"] != Store.Password)
            {
                session.Flash = "That email and password don't match.";
                session.FlashAlert = true;
                return Results.Redirect("/session/new");
            }
            session.SignedIn = true;
            session.Flash = "Signed in.";
            session.FlashAlert = false;
            return Results.Redirect("/dashboard");
        });
        Post("/session/sign_out", (_, _, session) =>
        {
            session.SignedIn = false;
            return "/session/new";
        }, "Signed out.");

        // The OAuth handoff: the start page in the system browser, the callback to the app, and the
        // exchange in the app's web view, which checks the verifier against the challenge.
        app.MapGet("/native_oauth/start", (HttpContext context) =>
        {
            var challenge = context.Request.Query["challenge"].ToString();
            return Page(context, "Sign in with the stand-in provider", challenge.Length == 0
                ? "<p>This sign-in was not started by the app.</p>"
                : $"<p><a href=\"/native_oauth/authorize?challenge={Uri.EscapeDataString(challenge)}\">Continue as {E(Store.UserName)}</a></p>");
        });
        app.MapGet("/native_oauth/authorize", (HttpContext context) =>
        {
            var token = StandInServer.Token();
            store.Handoffs[token] = context.Request.Query["challenge"].ToString();
            return Results.Redirect($"{OAuthHandoff.CallbackScheme}://{OAuthHandoff.CallbackHost}?token={token}&provider=stand-in");
        });
        app.MapGet("/native_oauth/exchange", (HttpContext context) =>
        {
            var query = context.Request.Query;
            if (!store.Handoffs.Remove(query["token"].ToString(), out var challenge)
                || OAuthHandoff.ChallengeFor(query["verifier"].ToString()) != challenge)
            {
                return Page(context, "Sign-in failed", "<p>That sign-in could not be finished. Please start again.</p>", status: 422);
            }
            var session = StandInServer.StartSession(context, store);
            session.SignedIn = true;
            session.Flash = "Signed in.";
            return Results.Redirect("/dashboard");
        });

        // The pages the app routes to.
        Get("/dashboard", context => Page(context, "Dashboard",
            Notes(store.Notes.Where(n => n.Active).OrderByDescending(n => n.UpdatedAt).Take(5)), "/notes/new"));
        Get("/notes/inbox", context => Page(context, "Inbox", Notes(store.ActiveIn(null, null)), "/notes/new"));
        Get("/notes/favorited", context => Page(context, "Favorites", Notes(store.Notes.Where(n => n.Active && n.Favorited))));
        Get("/notes/archived", context => Page(context, "Archive", Notes(store.Notes.Where(n => n.Archived && !n.Deleted))));
        Get("/notes/trash", context => Page(context, "Recycle Bin", Notes(store.Notes.Where(n => n.Deleted))));
        Get("/notes/search", context =>
        {
            var text = context.Request.Query["q"].ToString().Trim();
            return Page(context, "Search", $"<form><input name=\"q\" value=\"{E(text)}\"><button>Search</button></form>"
                + (text.Length == 0 ? "" : Notes(store.Notes.Where(n => n.Active && (n.Title + " " + n.Body).Contains(text, StringComparison.OrdinalIgnoreCase)))));
        });
        string NewNoteForm(HttpContext context, string action) => Form(context, action,
            $"<input type=\"hidden\" name=\"container_id\" value=\"{E(context.Request.Query["container_id"])}\">"
            + "<label>Title <input name=\"title\"></label><label>Note <textarea name=\"body\"></textarea></label>", "Create note");
        Get("/notes/new", context => Page(context, "New note", NewNoteForm(context, "/notes")));
        Get("/teams/{team:long}/notes/new", context => Page(context, "New team note", NewNoteForm(context, $"/teams/{Store.TeamId}/notes")));
        Get("/notes/capture", context => Page(context, "Capture",
            "<p>Forward email to <b>ada+capture@example.com</b> and it lands in your Inbox.</p>" + NewNoteForm(context, "/notes")));
        string Create(IFormCollection form, long? team)
        {
            var note = new Note
            {
                Id = store.NextId(), TeamId = team, FolderId = Store.Number(form["container_id"]) is { } folder ? folder : null,
                Title = form["title"].ToString() is { Length: > 0 } title ? title : "Untitled", Body = form["body"].ToString(),
                CreatedAt = DateTimeOffset.UtcNow, UpdatedAt = DateTimeOffset.UtcNow,
            };
            store.Notes.Add(note);
            return "/" + store.NotePath(note);
        }
        Post("/notes", (_, form, _) => Create(form, null), "Note created.");
        Post("/teams/{team:long}/notes", (_, form, _) => Create(form, Store.TeamId), "Note created.");
        IResult NotePage(HttpContext context, long id) => store.Notes.Find(n => n.Id == id) is { } note
            ? Page(context, note.Title, $"<p>{E(note.Body)}</p><p>In {E(store.Native(note).Location)}{string.Concat(note.Tags.Select(t => " #" + E(t)))}</p>")
            : Page(context, "Not found", "<p>That note doesn't exist.</p>", status: 404);
        Get("/notes/{id:long}", context => NotePage(context, long.Parse((string)context.Request.RouteValues["id"]!)));
        Get("/teams/{team:long}/notes/{id:long}", context => NotePage(context, long.Parse((string)context.Request.RouteValues["id"]!)));
        Get("/teams/{team:long}", context => Page(context, Store.TeamName,
            Folders(store.ChildrenOf(null, Store.TeamId)) + Notes(store.Notes.Where(n => n.Active && n.TeamId == Store.TeamId)), $"/teams/{Store.TeamId}/notes/new"));

        Get("/containers", context => Page(context, "Folders", Folders(store.ChildrenOf(null, null)) + "<h2>Shared with you</h2>" + Folders(store.Shared)
            + Form(context, "/exports", "", "Export all notes")));
        Post("/exports", (_, _, _) =>
        {
            store.ExportStarted = DateTimeOffset.UtcNow;
            return "/containers";
        }, "Export started.");
        Get("/containers/archived", context => Page(context, "Archived folders", "<p>No archived folders.</p>"));
        Get("/containers/new", context => Page(context, "New folder", Form(context, "/containers",
            $"<input type=\"hidden\" name=\"parent_id\" value=\"{E(context.Request.Query["parent_id"])}\"><label>Name <input name=\"name\"></label><label>Emoji <input name=\"emoji\"></label>", "Create folder")));
        Post("/containers", (_, form, _) =>
        {
            var folder = new Folder
            {
                Id = store.NextId(), Name = form["name"].ToString() is { Length: > 0 } name ? name : "Untitled folder",
                Emoji = form["emoji"].ToString() is { Length: > 0 } emoji ? emoji : null,
                ParentId = Store.Number(form["parent_id"]) is { } parent ? parent : null, Position = store.Folders.Count,
            };
            store.Folders.Add(folder);
            return $"/containers/{folder.Id}";
        }, "Folder created.");
        Folder? FolderOf(HttpContext context) => store.FolderById(long.Parse((string)context.Request.RouteValues["id"]!));
        Get("/containers/{id:long}", context => FolderOf(context) is { } folder
            ? Page(context, folder.Name, $"<p>{E(folder.Description)}</p>" + Folders(store.ChildrenOf(folder.Id, folder.TeamId))
                + Notes(store.ActiveIn(folder.Id, folder.TeamId)), $"/notes/new?container_id={folder.Id}")
            : Page(context, "Not found", "<p>That folder doesn't exist.</p>", status: 404));
        Get("/containers/{id:long}/edit", context => FolderOf(context) is { } folder
            ? Page(context, "Edit folder", Form(context, $"/containers/{folder.Id}",
                $"<label>Name <input name=\"name\" value=\"{E(folder.Name)}\"></label><label id=\"llm-instructions\">Instructions <textarea name=\"description\">{E(folder.Description)}</textarea></label>", "Save"))
            : Page(context, "Not found", "<p>That folder doesn't exist.</p>", status: 404));
        Post("/containers/{id:long}", (context, form, _) =>
        {
            if (FolderOf(context) is { } folder)
            {
                folder.Name = form["name"].ToString() is { Length: > 0 } name ? name : folder.Name;
                folder.Description = form["description"];
            }
            return $"/containers/{context.Request.RouteValues["id"]}";
        }, "Folder saved.");

        Get("/tags", context => Page(context, "Tags",
            "<ul>" + string.Concat(store.Tags.Select(t => $"<li><a href=\"/tags/{t.Id}\">#{E(t.Name)}</a></li>")) + "</ul>"));
        Get("/tags/{id:long}", context => store.Tags.Find(t => t.Id == long.Parse((string)context.Request.RouteValues["id"]!)) is { Name: not null } tag
            ? Page(context, "#" + tag.Name, Notes(store.Notes.Where(n => n.Active && n.Tags.Contains(tag.Name))))
            : Page(context, "Not found", "<p>That tag doesn't exist.</p>", status: 404));

        Get("/email-addresses", context => Page(context, "Email addresses", "<p>Forward email to <b>ada+capture@example.com</b> and it lands in your Inbox.</p>"));
        Get("/settings", context => Page(context, "Settings",
            $"<p>Signed in as {E(Store.UserName)} ({E(Store.Email)}).</p>" + Form(context, "/session/sign_out", "", "Sign out")));
        Get("/ai/instructions", context => Page(context, "AI instructions", $"<p>{E(store.Instructions)}</p><p><a href=\"/ai/instructions/edit\">Edit</a></p>"));
        Get("/ai/instructions/edit", context => Page(context, "Edit AI instructions",
            Form(context, "/ai/instructions", $"<textarea name=\"instructions\">{E(store.Instructions)}</textarea>", "Save")));
        Post("/ai/instructions", (_, form, _) =>
        {
            store.Instructions = form["instructions"].ToString();
            return "/ai/instructions";
        }, "Instructions saved.");
        Get("/graph", context => Page(context, "Graph", $"<p>{store.Notes.Count(n => n.Active)} notes, {store.Folders.Count} folders.</p>"));
        Get("/exports/{id:long}/download", context => Results.File(
            System.Text.Encoding.UTF8.GetBytes(string.Join("\n\n", store.Notes.Where(n => n.Active).Select(n => $"# {n.Title}\n{n.Body}"))),
            "text/markdown", "ralviria-export.md"));
        app.MapGet("/docs/windows-app", (HttpContext context) => Page(context, "The Windows app",
            "<p>Ralviria for Windows shows your lists natively and everything else as the web pages it knows.</p>"));
    }
}

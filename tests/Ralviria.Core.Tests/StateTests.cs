/*
 * Checks the state the app keeps between runs: WindowSet's JSON round trip and its lenient
 * reading, JsonFileSettingsStore's writes and reloads, and SortMemory, which picks and saves a
 * sort per list. Reading shows that foreign URLs, bad entries, unreadable text and an unknown
 * version yield fewer or no windows instead of throwing. Each test has its own temporary folder,
 * deleted by Dispose, so the file stores do not share files across tests.
 */
using Ralviria.Core.Lists;
using Ralviria.Core.Restoration;
using Ralviria.Core.Routing;
using Ralviria.Core.Settings;

namespace Ralviria.Core.Tests;

/// <summary>What the app keeps on disk: its windows, its settings and the sort of each list.</summary>
public sealed class StateTests : IDisposable
{
    private static readonly Server Server = Server.Production;
    /// <summary>
    /// xUnit creates one instance per test, so each test gets a fresh folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("ralviria-tests-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void A_window_set_survives_its_json()
    {
        var set = new WindowSet
        {
            Windows =
            [
                new WindowState
                {
                    // The negative X must survive the round trip unchanged.
                    Id = "main-1", Place = "https://ralviria.com/containers/4", OpenNote = "https://ralviria.com/notes/7",
                    SidebarVisible = false, Maximized = true, Bounds = new WindowBounds { X = -8, Y = 20, Width = 1200, Height = 800 },
                },
                new WindowState { Id = "note-1", Kind = "note", OpenNote = "https://ralviria.com/teams/2/notes/9" },
            ],
        };

        // The first window sets no Kind, so the "main" read back below is the default.
        var restored = WindowSet.FromJson(set.ToJson(), Server);

        Assert.Equal(2, restored.Windows.Count);
        var main = restored.Windows[0];
        Assert.Equal(("main-1", "main", "https://ralviria.com/containers/4", "https://ralviria.com/notes/7", false, true),
            (main.Id, main.Kind, main.Place, main.OpenNote, main.SidebarVisible, main.Maximized));
        Assert.Equal((-8, 20, 1200, 800), (main.Bounds!.X, main.Bounds.Y, main.Bounds.Width, main.Bounds.Height));
        // IsNoteWindow follows from the "note" kind.
        Assert.Equal(("note-1", true, "https://ralviria.com/teams/2/notes/9"),
            (restored.Windows[1].Id, restored.Windows[1].IsNoteWindow, restored.Windows[1].OpenNote));
    }

    [Fact]
    public void A_foreign_note_window_is_dropped_and_a_foreign_place_forgotten()
    {
        // Window a is a note window with a foreign note and is dropped, and the null entry is
        // skipped. Window b keeps its own note but loses its foreign place and its 50-wide bounds.
        // The last entry, with an empty id and an odd kind, is kept.
        const string json = """
            {"version": 1, "windows": [
              {"id": "a", "kind": "note", "open_note": "https://evil.example/notes/1"},
              null,
              {"id": "b", "kind": "main", "place": "https://evil.example/x", "open_note": "https://ralviria.com/notes/2",
               "bounds": {"x": 0, "y": 0, "width": 50, "height": 900}},
              {"id": "", "kind": "odd"}
            ]}
            """;

        var windows = WindowSet.FromJson(json, Server).Windows;

        Assert.Equal(2, windows.Count);
        Assert.Equal(("b", null, "https://ralviria.com/notes/2", null), (windows[0].Id, windows[0].Place, windows[0].OpenNote, windows[0].Bounds));
        Assert.Equal("main", windows[1].Kind);
        // The empty id is replaced with a new, non-empty one.
        Assert.False(string.IsNullOrEmpty(windows[1].Id));
    }

    [Fact]
    public void Unreadable_or_newer_window_sets_restore_nothing()
    {
        // Null text, broken JSON, windows that are not an array and version 2 each restore
        // nothing.
        Assert.Empty(WindowSet.FromJson(null, Server).Windows);
        Assert.Empty(WindowSet.FromJson("{not json", Server).Windows);
        Assert.Empty(WindowSet.FromJson("""{"windows": 3}""", Server).Windows);
        Assert.Empty(WindowSet.FromJson("""{"version": 2, "windows": [{"id": "a"}]}""", Server).Windows);
    }

    [Fact]
    public void Settings_survive_a_reload_and_a_null_deletes()
    {
        // The Ralviria subfolder does not exist yet; the reload below shows the write still lands.
        var path = Path.Combine(_folder, "Ralviria", "settings.json");
        var store = new JsonFileSettingsStore(path);
        store.Set("theme", "dark");
        store.Set("listSort:/native/inbox", "oldest");
        // Setting null removes the key instead of storing null.
        store.Set("theme", null);

        var reloaded = new JsonFileSettingsStore(path);

        Assert.Null(reloaded.Get("theme"));
        Assert.Equal("oldest", reloaded.Get("listSort:/native/inbox"));
        Assert.Equal(["listSort:/native/inbox"], reloaded.Keys);
    }

    [Fact]
    public void A_corrupt_settings_file_starts_empty_and_is_overwritten()
    {
        var path = Path.Combine(_folder, "settings.json");
        // A truncated JSON object.
        File.WriteAllText(path, "{\"theme\": ");

        // Construction does not throw on the bad file; the store starts empty and its next write
        // replaces the file.
        var store = new JsonFileSettingsStore(path);
        store.Set("theme", "light");

        Assert.Equal("light", new JsonFileSettingsStore(path).Get("theme"));
    }

    [Fact]
    public void A_sort_is_remembered_per_list()
    {
        var store = new JsonFileSettingsStore(Path.Combine(_folder, "settings.json"));
        // The key is listSort: plus the list's native request path, as the final assertion shows.
        new SortMemory(store).Remember(new ListRoute.Folder(42), Sorts.Title);

        var sorts = new SortMemory(new JsonFileSettingsStore(Path.Combine(_folder, "settings.json")));

        Assert.Equal(Sorts.Title, sorts.Opening(new ListRoute.Folder(42)));
        // A list with nothing remembered opens with Recent.
        Assert.Equal(Sorts.Recent, sorts.Opening(new ListRoute.Folder(43)));
        Assert.Equal("title", store.Get("listSort:/native/folders/42"));
    }

    [Fact]
    public void A_link_sort_outranks_the_remembered_one_without_being_saved()
    {
        var store = new InMemorySettingsStore();
        var sorts = new SortMemory(store);
        sorts.Remember(new ListRoute.Inbox(), Sorts.Oldest);

        // A recognised sort in the link wins over the remembered Oldest, and title_asc maps to
        // Title. "Newest" is not recognised, so the remembered sort applies; no link sort is
        // saved.
        Assert.Equal(Sorts.TitleDesc, sorts.Opening(new ListRoute.Inbox(), new Uri("https://ralviria.com/notes/inbox?sort=title_desc")));
        Assert.Equal(Sorts.Title, sorts.Opening(new ListRoute.Inbox(), new Uri("https://ralviria.com/notes/inbox?sort=title_asc")));
        Assert.Equal(Sorts.Oldest, sorts.Opening(new ListRoute.Inbox(), new Uri("https://ralviria.com/notes/inbox?sort=Newest")));
        // A search route carries its own sort in its query.
        Assert.Equal(Sorts.Title, sorts.Opening(new ListRoute.Search(new SearchQuery("x", Sort: Sorts.Title))));
    }

    [Fact]
    public void The_default_or_an_unknown_sort_is_remembered_as_nothing_and_sign_out_forgets_every_sort()
    {
        var store = new InMemorySettingsStore();
        var sorts = new SortMemory(store);
        store.Set("theme", "dark");
        // Only favorites' Oldest is stored: tag 3's sort is cleared when it returns to Recent, and
        // the search and dashboard sorts are not kept.
        sorts.Remember(new ListRoute.Favorites(), Sorts.Oldest);
        sorts.Remember(new ListRoute.Tag(3), Sorts.Title);
        sorts.Remember(new ListRoute.Tag(3), Sorts.Recent);
        sorts.Remember(new ListRoute.Search(new SearchQuery("x")), Sorts.Oldest);
        sorts.Remember(new ListRoute.Dashboard(), Sorts.Oldest);

        Assert.Equal(["listSort:/native/favorites", "theme"], store.Keys.Order());

        // Only the sort keys go; the unrelated theme setting survives.
        sorts.ForgetAll();

        Assert.Equal(["theme"], store.Keys);
    }
}

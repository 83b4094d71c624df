using Ralviria.Core.Json;

namespace Ralviria.Core.Lists;

/// <summary>
/// where one row of the native dashboard comes from: a nudge card, the plan meter, a row of
/// folders, a note, or an empty state with its actions.
/// </summary>
public abstract record DashboardRow
{
    /// <summary>
    /// the private constructor keeps the nested records as the only kinds of row, so a switch over
    /// them can cover every case.
    /// </summary>
    private DashboardRow()
    {
    }

    public sealed record Card(NativeNudgeCard Nudge) : DashboardRow;

    public sealed record Meter(NativePlanMeter PlanMeter) : DashboardRow;

    public sealed record Folders(IReadOnlyList<NativeFolderRow> Rows) : DashboardRow;

    public sealed record Note(NativeNote Value) : DashboardRow;

    public sealed record Empty(DashboardEmpty State) : DashboardRow;
}

/// <summary>
/// one section of the dashboard, with an optional title, an optional link to see everything, and
/// its rows.
/// </summary>
public sealed record DashboardSection(string? Title, Uri? ViewAll, IReadOnlyList<DashboardRow> Rows);

/// <summary>
/// how a dashboard response becomes the sections the list lays out: the card, the meter, the
/// folders, each team, the favorites, and the recent notes, in that order.
/// </summary>
public static class DashboardSections
{
    /// <param name="sidebarShowsFolders">
    /// whether the sidebar already lists the folders: then the Folders section is left out unless
    /// there are no folders, in which case it still offers to create the first one.
    /// </param>
    public static IReadOnlyList<DashboardSection> Build(NativeDashboardResponse response, Server server, bool sidebarShowsFolders)
    {
        var sections = new List<DashboardSection>();
        if (response.Card is { } card)
        {
            sections.Add(new DashboardSection(null, null, [new DashboardRow.Card(card)]));
        }
        if (response.PlanMeter is { } meter)
        {
            sections.Add(new DashboardSection(null, null, [new DashboardRow.Meter(meter)]));
        }
        // with folders present and the sidebar listing them, the section is dropped; with none, it
        // appears anyway so the create prompt is never lost.
        if (response.Folders.Count == 0 || !sidebarShowsFolders)
        {
            // built even when unused; only the zero-folder branch below puts it in a row.
            var createFolder = new DashboardEmpty("folder", "No folders yet", "Folders help you organize notes into topics or projects.", "Create your first folder", server.Resolve("containers/new"), null, null);
            sections.Add(new DashboardSection(
                "Folders",
                server.Resolve("containers"),
                response.Folders.Count == 0 ? [new DashboardRow.Empty(createFolder)] : [new DashboardRow.Folders(response.Folders)]));
        }
        foreach (var team in response.Teams)
        {
            List<DashboardRow> rows = [];
            // a team with no folders gets no empty folder row; only missing notes get a prompt.
            if (team.Folders.Count > 0)
            {
                rows.Add(new DashboardRow.Folders(team.Folders));
            }
            if (team.Notes.Count == 0)
            {
                // each action label is present only with its link, so a team missing either URL
                // shows no button for it.
                rows.Add(new DashboardRow.Empty(new DashboardEmpty("doc.text", "No notes yet", "Notes shared with your team will appear here.", team.NewNoteUrl is null ? null : "Write a note", team.NewNoteUrl, team.InviteUrl is null ? null : "Invite a teammate", team.InviteUrl)));
            }
            else
            {
                rows.AddRange(team.Notes.Select(note => new DashboardRow.Note(note)));
            }
            sections.Add(new DashboardSection(team.Name, team.Url, rows));
        }
        // an empty favorites list leaves no section at all, unlike recent notes below.
        if (response.Favorites.Count > 0)
        {
            sections.Add(new DashboardSection("Favorites", server.Resolve("notes/favorited"), response.Favorites.Select(note => new DashboardRow.Note(note) as DashboardRow).ToList()));
        }
        // recent notes always yield a section, so the dashboard never ends without one.
        if (response.Recent.Count > 0)
        {
            sections.Add(new DashboardSection("Recent notes", server.Resolve("notes/search"), response.Recent.Select(note => new DashboardRow.Note(note) as DashboardRow).ToList()));
        }
        else
        {
            // untitled with no view-all link, because there is nothing yet to view.
            sections.Add(new DashboardSection(null, null, [new DashboardRow.Empty(new DashboardEmpty("doc.text", "No notes yet", "Your recent notes will appear here.", "Write a note", server.Resolve("notes/new"), null, null))]));
        }
        return sections;
    }
}

using System.Globalization;
using Ralviria.Core.Json;

namespace Ralviria.Core.Lists;

/// <summary>
/// The words list pages use. Kept beside the markup so the front ends do not
/// drift apart.
/// </summary>
public static class ListText
{
    /// <summary>"1 folder" / "3 folders".</summary>
    public static string Counted(int number, string noun) =>
        number == 1 ? $"1 {noun}" : $"{number} {noun}s";

    /// <summary>
    /// How long ago, in the steps a list date uses.
    /// </summary>
    public static string RelativeAge(DateTimeOffset date, DateTimeOffset now)
    {
        TimeSpan elapsed = now - date;
        // Under a minute, including a date slightly ahead of now (negative elapsed), reads as
        // "just now".
        if (elapsed.TotalSeconds < 60)
        {
            return "just now";
        }
        if (elapsed.TotalMinutes < 60)
        {
            return $"{(int)elapsed.TotalMinutes} min. ago";
        }
        if (elapsed.TotalHours < 24)
        {
            return $"{(int)elapsed.TotalHours} hr. ago";
        }
        // Truncates: 6 days 23 hours is 6 days; 47 hours is "1 day ago".
        int days = (int)elapsed.TotalDays;
        if (days < 7)
        {
            return days == 1 ? "1 day ago" : $"{days} days ago";
        }
        // From 7 to 34 days counts whole weeks, so 34 days reads "4 wk. ago" rather than a month.
        if (days < 35)
        {
            return $"{days / 7} wk. ago";
        }
        if (days < 365)
        {
            // Days 35 to 364 divide by 30, so 35 days gives 1 and 364 gives 12; the Max keeps the
            // result at least 1.
            return $"{Math.Max(1, days / 30)} mo. ago";
        }
        // Whole years only: 729 days still reads "1 yr. ago".
        return $"{days / 365} yr. ago";
    }

    /// <summary>"24 Oct" with the year added once it no longer is this year.</summary>
    public static string ListDate(DateTimeOffset date, DateTimeOffset now, CultureInfo? culture = null)
    {
        culture ??= CultureInfo.CurrentCulture;
        // The date is moved into the viewer's offset first, so a note near midnight takes the year
        // and day the viewer sees.
        DateTimeOffset shown = date.ToOffset(now.Offset);
        return shown.Year == now.Year
            ? shown.ToString("d MMM", culture)
            : shown.ToString("d MMM yyyy", culture);
    }

    /// <summary>The calendar month a note is grouped under, in the viewer's offset.</summary>
    public static (int Year, int Month) MonthOf(DateTimeOffset date, TimeSpan offset)
    {
        DateTimeOffset shown = date.ToOffset(offset);
        return (shown.Year, shown.Month);
    }

    /// <summary>"FEBRUARY 2024".</summary>
    public static string MonthHeading(
        DateTimeOffset date, TimeSpan offset, CultureInfo? culture = null)
    {
        culture ??= CultureInfo.CurrentCulture;
        return date.ToOffset(offset).ToString("MMMM yyyy", culture).ToUpper(culture);
    }

    /// <summary>
    /// For each note, the month heading and how many rows follow under it in the
    /// same month, parallel to the notes. Every note carries the heading of its
    /// month and the count of rows from it to the month's end.
    /// </summary>
    public static IReadOnlyList<(string Heading, int Rows)?> MonthHeadings(
        IReadOnlyList<NativeNote> notes,
        TimeSpan offset,
        CultureInfo? culture = null)
    {
        (string Heading, int Rows)?[] headings = new (string, int)?[notes.Count];
        for (int index = 0; index < notes.Count; index++)
        {
            (int Year, int Month) month = MonthOf(notes[index].UpdatedAt, offset);
            // Counts forward while the month matches, so the list is assumed ordered with each
            // month's notes adjacent; a month split in two gets two runs, each counted separately.
            int end = index + 1;
            while (end < notes.Count && MonthOf(notes[end].UpdatedAt, offset) == month)
            {
                end++;
            }
            // Example: notes in Feb, Feb, Jan give rows 2, 1, 1; the front end shows the heading
            // only where it starts a run.
            headings[index] = (MonthHeading(notes[index].UpdatedAt, offset, culture), end - index);
        }
        return headings;
    }

    /// <summary>
    /// The snippet's <c>**…**</c> marks as runs, in order, flagged where a match
    /// was. The marks never reach the reader.
    /// </summary>
    public static IReadOnlyList<(string Text, bool Match)> SnippetParts(string snippet)
    {
        // Split leaves odd indexes inside a pair of marks: "a **b** c" gives "a ", "b", " c" with
        // "b" flagged. An unpaired trailing mark flags the tail.
        string[] parts = snippet.Split("**");
        var runs = new List<(string Text, bool Match)>();
        for (int index = 0; index < parts.Length; index++)
        {
            // Empty pieces from adjacent or leading marks are dropped so no blank run is emitted.
            if (parts[index].Length > 0)
            {
                runs.Add((parts[index], index % 2 == 1));
            }
        }
        return runs;
    }

    /// <summary>
    /// What a filing announcement is spoken as: the verb and the note, or the verb
    /// and how many notes.
    /// </summary>
    public static string Filed(string verb, IReadOnlyList<NativeNote> notes) =>
        notes.Count == 1
            ? $"{verb} \u201c{notes[0].Title}\u201d"
            : $"{verb} {notes.Count} notes";

    /// <summary>"Moved 3 notes to Books" / "Moved to Books".</summary>
    public static string Moved(int count, string folder) =>
        count == 1 ? $"Moved to {folder}" : $"Moved {count} notes to {folder}";

    /// <summary>
    /// The done message, followed by how many notes still link to what was acted
    /// on when there are any: "Deleted. 2 notes still link to them."
    /// </summary>
    public static string WithReferrers(string done, int referrers) =>
        referrers <= 0
            ? done
            : $"{done}. {Counted(referrers, "note")} still {(referrers == 1 ? "links" : "link")} to {(referrers == 1 ? "it" : "them")}.";

    /// <summary>
    /// What the selection header reads: "N selected", or the prompt at zero.
    /// </summary>
    public static string Selected(int count) =>
        count == 0 ? "Select notes" : $"{count} selected";

    /// <summary>
    /// What an empty inbox says: its capture address when it has one, otherwise
    /// the text the caller gives.
    /// </summary>
    public static string EmptyInbox(string? captureAddress, string fallback) =>
        captureAddress is null
            ? fallback
            : "Inbox is empty.\nEmail a note to " + captureAddress + " and it lands here.";

    /// <summary>"No notes match “draught”." or "No notes yet."</summary>
    public static string NoSearchResults(string query) =>
        query.Trim().Length == 0 ? "No notes yet." : "No notes match \u201c" + query.Trim() + "\u201d.";

    /// <summary>
    /// The line that opens "What applies here": "2 layers apply here".
    /// </summary>
    public static string LayersApply(int layers) =>
        Counted(layers, "layer") + " " + (layers == 1 ? "applies" : "apply") + " here";
}

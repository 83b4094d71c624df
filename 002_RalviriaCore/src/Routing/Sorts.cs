using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralviria.Core.Routing
{
    /// The list orders a URL's "sort" parameter can name.
    public static class Sorts
    {
        public const string Recent = "recent";
        public const string Oldest = "oldest";
        public const string Title = "title";
        public const string TitleDesc = "title_desc";

        /// The orders offered, with their labels. A URL that names anything else is read as no sort at all.
        public static IReadOnlyList<(string Label, string Query)> All { get; } = new[]
        {
            (Label: "Recent", Query: Recent),
            (Label: "Oldest", Query: Oldest),
            (Label: "A to Z", Query: Title),
            (Label: "Z to A", Query: TitleDesc),
        };

        /// Whether "value" is one of the known orders.
        public static bool IsKnown(string value) => value != null && All.Any(sort => sort.Query == value);

        /// The order a URL names, or null: there is no "sort" parameter at all, or the URL names
        /// an unknown one.
        public static string NamedIn(Uri url)
        {
            var value = UrlQuery.Get(url, "sort");
            // title_asc is read as title.
            if (value == "title_asc") return Title;
            // Null and any value outside All return null, which callers read as no sort; matching
            // is case-sensitive, so "Recent" is unknown.
            return IsKnown(value) ? value : null;
        }
    }
}

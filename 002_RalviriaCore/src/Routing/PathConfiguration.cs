using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Ralviria.Core.Routing
{
    /// A decoded path configuration: a list of rules and the shared settings. Each rule is examined
    /// in order of appearance and every rule whose patterns match the path contributes its properties.
    public sealed class PathConfiguration
    {
        /// <summary>
        /// Bounds each match so a pathological pattern or URL cannot stall navigation.
        /// </summary>
        private static readonly TimeSpan MatchTimeout = TimeSpan.FromMilliseconds(100);

        /// The path configuration embedded in the assembly, which needs no network to navigate.
        public static PathConfiguration BuiltIn { get; } = Parse(ReadBuiltIn());

        /// Rules and shared settings decoded from the JSON "json".
        /// A pattern that is not a valid regular expression is skipped and a rule left without patterns
        /// is dropped; a document that is not JSON or has no "rules" array is a failure.
        public static PathConfiguration Parse(string json)
        {
            JsonDocument document;
            try
            {
                document = JsonDocument.Parse(json);
            }
            catch (JsonException error)
            {
                // JsonException is rethrown as FormatException so callers handle one failure type
                // for bad text and bad shape.
                throw new FormatException("The path configuration is not JSON.", error);
            }

            // The using block disposes the pooled document when parsing ends, so every element
            // kept beyond it is cloned first.
            using (document)
            {
                var root = document.RootElement;
                // The root must be an object holding a "rules" array; "settings" is optional and
                // an absent one leaves Settings empty.
                if (root.ValueKind != JsonValueKind.Object
                    || !root.TryGetProperty("rules", out var rulesElement)
                    || rulesElement.ValueKind != JsonValueKind.Array)
                {
                    throw new FormatException("A path configuration has a \"rules\" array.");
                }

                var rules = new List<Rule>();
                foreach (var element in rulesElement.EnumerateArray())
                {
                    // Entries of the rules array that are not objects are ignored, not treated as
                    // a failure.
                    if (element.ValueKind != JsonValueKind.Object) continue;

                    var patterns = new List<Regex>();
                    if (element.TryGetProperty("patterns", out var patternsElement)
                        && patternsElement.ValueKind == JsonValueKind.Array)
                    {
                        foreach (var value in patternsElement.EnumerateArray())
                        {
                            if (value.ValueKind != JsonValueKind.String) continue;
                            try
                            {
                                // Each pattern carries a 100 ms match timeout; a string that is
                                // not a valid expression throws ArgumentException and is skipped,
                                // so one bad pattern does not reject the whole file.
                                patterns.Add(new Regex(value.GetString(), RegexOptions.CultureInvariant, MatchTimeout));
                            }
                            catch (ArgumentException)
                            {
                            }
                        }
                    }

                    var properties = new Dictionary<string, JsonElement>();
                    if (element.TryGetProperty("properties", out var propertiesElement)
                        && propertiesElement.ValueKind == JsonValueKind.Object)
                    {
                        foreach (var property in propertiesElement.EnumerateObject())
                        {
                            // Clone detaches the value from the document, which is disposed before
                            // any rule is consulted; a repeated name keeps its last value.
                            properties[property.Name] = property.Value.Clone();
                        }
                    }

                    // A rule whose patterns were all missing or invalid could never match, so it
                    // is dropped rather than kept.
                    if (patterns.Count > 0) rules.Add(new Rule(patterns, properties));
                }

                var settings = new Dictionary<string, JsonElement>();
                if (root.TryGetProperty("settings", out var settingsElement)
                    && settingsElement.ValueKind == JsonValueKind.Object)
                {
                    foreach (var setting in settingsElement.EnumerateObject())
                    {
                        settings[setting.Name] = setting.Value.Clone();
                    }
                }

                return new PathConfiguration(rules, settings);
            }
        }

        /// Every rule whose patterns match the URL's path and query, top to bottom, each
        /// contributing its own entries: a later entry for a name overrides an earlier one.
        public PathProperties PropertiesFor(Uri url)
        {
            // Patterns are matched against the path and query together, not the full URL, so a
            // scheme or host never affects which rule applies.
            var location = UrlQuery.PathAndQuery(url);
            var values = new Dictionary<string, JsonElement>();
            foreach (var rule in _rules)
            {
                if (!rule.Matches(location)) continue;
                // Later rules overwrite earlier entries of the same name, so order in the file
                // decides precedence; for example a first rule setting context "default" and a
                // later one setting "modal" yield "modal".
                foreach (var (name, value) in rule.Properties) values[name] = value;
            }
            return new PathProperties(values);
        }

        public int RuleCount => _rules.Count;

        private readonly IReadOnlyList<Rule> _rules;

        private PathConfiguration(IReadOnlyList<Rule> rules, IReadOnlyDictionary<string, JsonElement> settings)
        {
            _rules = rules;
            Settings = settings;
        }

        /// The shared settings of the document.
        public IReadOnlyDictionary<string, JsonElement> Settings { get; }

        private sealed record Rule(IReadOnlyList<Regex> Patterns, IReadOnlyDictionary<string, JsonElement> Properties)
        {
            public bool Matches(string location)
            {
                foreach (var pattern in Patterns)
                {
                    try
                    {
                        // A pattern that times out counts as not matching and the next pattern is
                        // tried, so a slow expression never throws out of PropertiesFor.
                        if (pattern.IsMatch(location)) return true;
                    }
                    catch (RegexMatchTimeoutException)
                    {
                    }
                }
                return false;
            }
        }

        private static string ReadBuiltIn()
        {
            // Ralviria.Core assembly manifest resource stream; no disk read is involved.
            // The stream ends when the using block does, so the document read from it stays available.
            var assembly = typeof(PathConfiguration).Assembly;
            // Single throws when no resource, or more than one, ends with this name, so a
            // packaging mistake fails at the first use of BuiltIn.
            var resource = assembly.GetManifestResourceNames().Single(r => r.EndsWith("BuiltInPathConfiguration.json", StringComparison.Ordinal));
            using var stream = assembly.GetManifestResourceStream(resource)!;
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }

    /// The properties contributed by the rules whose patterns match one URL.
    public sealed class PathProperties
    {
        /// Properties with no entries.
        public static PathProperties None { get; } = new PathProperties(new Dictionary<string, JsonElement>());

        /// Every property the matching rules contributed.
        public IReadOnlyDictionary<string, JsonElement> All => _values;

        /// "context": "default" or "modal".
        public string Context => String("context") ?? "default";
        /// <summary>
        /// Compared exactly, so any context other than "modal", including a differently cased one,
        /// is not modal.
        /// </summary>
        public bool IsModal => Context == "modal";

        /// "presentation", or "default" when no rule sets one.
        public string Presentation => String("presentation") ?? "default";

        /// "query_string_presentation", or null when no rule sets one.
        public string QueryStringPresentation => String("query_string_presentation");

        public string ViewController => String("view_controller");

        /// "tab": the tab the matching rule selects.
        public string Tab => String("tab");

        /// The named value as a boolean, or null when it is not one.
        public bool? Bool(string name) => _values.TryGetValue(name, out var value)
            && (value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False) ? value.GetBoolean() : null;

        /// "refresh_on_return": whether the screen reloads its lists when it returns; false when unset.
        public bool RefreshOnReturn => Bool("refresh_on_return") ?? false;

        public PathProperties(IReadOnlyDictionary<string, JsonElement> values)
        {
            _values = values;
        }

        private readonly IReadOnlyDictionary<string, JsonElement> _values;

        /// The named value as a string, or null when it is not one.
        public string String(string name) => _values.TryGetValue(name, out var value)
            && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
    }
}

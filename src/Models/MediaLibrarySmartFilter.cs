/*
 * Defines a named smart filter as a list of rules that an item must all pass. A factory builds a
 * preset that keeps items modified within a time window before a given moment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BrinoRex.Modules.MediaLibrary.Models;

public sealed record MediaLibrarySmartFilter
{
    public string Id { get; init; } = Guid.NewGuid().ToString("N");

    public string Name { get; init; } = "";

    public List<MediaLibrarySmartFilterRule> Rules { get; init; } = [];

    public static MediaLibrarySmartFilter CreateRecentlyModified(
        string name,
        TimeSpan window,
        DateTimeOffset now) =>
        new()
        {
            Id = "recently-modified",
            Name = name.Trim(),
            Rules =
            [
                new MediaLibrarySmartFilterRule
                {
                    // The cutoff is stored as a round-trip "O" string that the rule parses back;
                    // for example, now at 12:00 with a two-hour window gives 10:00, so items
                    // modified at or after 10:00 match.
                    Field = MediaLibrarySmartFilterField.ModifiedAtUtc,
                    Operator = MediaLibrarySmartFilterOperator.GreaterThanOrEqual,
                    Value = now
                        .Subtract(window)
                        .ToString("O", CultureInfo.InvariantCulture)
                },
            ],
        };

    public bool Matches(MediaLibraryItem item)
    {
        // An empty rule list matches every item; otherwise All stops at the first rule that fails.
        return Rules.Count == 0 || Rules.All(rule => rule.Matches(item));
    }
}

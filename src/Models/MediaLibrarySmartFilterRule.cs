/*
 * Checks one smart-filter condition against a media item. The field chooses which item property to
 * read, the string Value is parsed into that property's type, and the operator then compares the
 * two. An unknown field, an operator the type does not support, or a Value that fails to parse
 * gives false rather than an exception.
 */
using System;
using System.Globalization;

namespace BrinoRex.Modules.MediaLibrary.Models;

public sealed record MediaLibrarySmartFilterRule
{
    public MediaLibrarySmartFilterField Field { get; init; }

    public MediaLibrarySmartFilterOperator Operator { get; init; }

    public string Value { get; init; } = "";

    public bool Matches(MediaLibraryItem item)
    {
        // Kind is compared through its enum name, so a Kind rule needs Value spelled as that name,
        // with case ignored.
        return Field switch
        {
            MediaLibrarySmartFilterField.Name => MatchString(item.Name),
            MediaLibrarySmartFilterField.Extension => MatchString(item.Extension),
            MediaLibrarySmartFilterField.Kind => MatchString(item.Kind.ToString()),
            MediaLibrarySmartFilterField.SizeBytes => MatchNumber(item.SizeBytes),
            MediaLibrarySmartFilterField.ModifiedAtUtc => MatchDate(item.ModifiedAtUtc),
            _ => false,
        };
    }

    private bool MatchString(string candidate)
    {
        // A null property counts as empty, so Equals then matches only an empty Value, and
        // Contains matches only when Value is empty.
        candidate ??= "";
        // Only Equals and Contains apply to text; GreaterThanOrEqual or LessThanOrEqual on a text
        // field always returns false.
        return Operator switch
        {
            MediaLibrarySmartFilterOperator.Equals =>
                string.Equals(candidate, Value, StringComparison.OrdinalIgnoreCase),
            MediaLibrarySmartFilterOperator.Contains =>
                candidate.Contains(Value, StringComparison.OrdinalIgnoreCase),
            _ => false,
        };
    }

    private bool MatchNumber(long candidate)
    {
        // Value is parsed on every call with the invariant culture and integer style, so "1,024"
        // or "1.5" fails and the rule matches nothing.
        if (!long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var expected))
            return false;

        return Operator switch
        {
            MediaLibrarySmartFilterOperator.Equals => candidate == expected,
            MediaLibrarySmartFilterOperator.GreaterThanOrEqual => candidate >= expected,
            MediaLibrarySmartFilterOperator.LessThanOrEqual => candidate <= expected,
            _ => false,
        };
    }

    private bool MatchDate(DateTimeOffset candidate)
    {
        // RoundtripKind reads the "O" strings written by the recently-modified preset and keeps
        // their offset, and DateTimeOffset comparisons use the underlying UTC instant.
        if (!DateTimeOffset.TryParse(
                Value,
                CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind,
                out var expected))
        {
            return false;
        }

        return Operator switch
        {
            MediaLibrarySmartFilterOperator.Equals => candidate == expected,
            MediaLibrarySmartFilterOperator.GreaterThanOrEqual => candidate >= expected,
            MediaLibrarySmartFilterOperator.LessThanOrEqual => candidate <= expected,
            _ => false,
        };
    }
}

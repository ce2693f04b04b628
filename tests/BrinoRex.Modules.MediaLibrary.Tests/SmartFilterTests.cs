/*
 * Tests check which of two fixed items a MediaLibrarySmartFilter lets through: an audio file 4,000
 * bytes in size, modified an hour before a fixed clock, and a video of 90,000 bytes, modified
 * three days before it. Filter and Rule build filters tersely. Matching runs a filter over Song
 * then Clip and returns the names that pass, in that order, so each assertion compares name
 * arrays. The cases cover single-field rules, two rules combined, the recently-modified factory,
 * an empty rule list, and values or operators that do not fit a field.
 */
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Tests;

public class SmartFilterTests
{
    /// <summary>
    /// A fixed clock keeps the items' ModifiedAtUtc offsets and the recent-window test independent
    /// of the real time.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2026, 12, 13, 12, 0, 0, TimeSpan.Zero);

    private static readonly MediaLibraryItem Song = new()
    {
        Name = "Summer Song.mp3", Extension = "MP3", Kind = MediaLibraryKind.Audio,
        SizeBytes = 4_000, ModifiedAtUtc = Now.AddHours(-1),
    };

    private static readonly MediaLibraryItem Clip = new()
    {
        Name = "holiday.mp4", Extension = "MP4", Kind = MediaLibraryKind.Video,
        SizeBytes = 90_000, ModifiedAtUtc = Now.AddDays(-3),
    };

    private static MediaLibrarySmartFilter Filter(params MediaLibrarySmartFilterRule[] rules) =>
        new() { Name = "test", Rules = [.. rules] };

    private static MediaLibrarySmartFilterRule Rule(
        MediaLibrarySmartFilterField field, MediaLibrarySmartFilterOperator op, string value) =>
        new() { Field = field, Operator = op, Value = value };

    private static string[] Matching(MediaLibrarySmartFilter filter) =>
        new[] { Song, Clip }.Where(filter.Matches).Select(item => item.Name).ToArray();

    [Fact]
    public void Rules_select_items_by_name_extension_kind_and_size()
    {
        // Lower-case "song" is expected to match "Summer Song.mp3", and "mp4" to equal "MP4", so
        // these comparisons ignore case.
        Assert.Equal(["Summer Song.mp3"], Matching(Filter(
            Rule(MediaLibrarySmartFilterField.Name, MediaLibrarySmartFilterOperator.Contains, "song"))));
        Assert.Equal(["holiday.mp4"], Matching(Filter(
            Rule(MediaLibrarySmartFilterField.Extension, MediaLibrarySmartFilterOperator.Equals, "mp4"))));
        Assert.Equal(["Summer Song.mp3"], Matching(Filter(
            Rule(MediaLibrarySmartFilterField.Kind, MediaLibrarySmartFilterOperator.Equals, "Audio"))));
        // Both rules must hold: Song's 4000 fails the first rule, and Clip's 90000 passes both
        // because the upper bound is inclusive.
        Assert.Equal(["holiday.mp4"], Matching(Filter(
            Rule(MediaLibrarySmartFilterField.SizeBytes, MediaLibrarySmartFilterOperator.GreaterThanOrEqual, "5000"),
            Rule(MediaLibrarySmartFilterField.SizeBytes, MediaLibrarySmartFilterOperator.LessThanOrEqual, "90000"))));
    }

    [Fact]
    public void Recently_modified_keeps_items_inside_the_window()
    {
        // The padded name is expected back trimmed. With a one-day window from Now, Song (one hour
        // old) is inside it and Clip (three days old) is outside.
        var filter = MediaLibrarySmartFilter.CreateRecentlyModified(" Recent ", TimeSpan.FromDays(1), Now);

        Assert.Equal("Recent", filter.Name);
        Assert.Equal(["Summer Song.mp3"], Matching(filter));
    }

    [Fact]
    public void Empty_rules_match_everything_and_bad_values_match_nothing()
    {
        // A filter with no rules passes both items.
        Assert.Equal(2, Matching(Filter()).Length);
        // A value that does not parse as a number is expected to reject every item rather than
        // throw.
        Assert.Empty(Matching(Filter(
            Rule(MediaLibrarySmartFilterField.SizeBytes, MediaLibrarySmartFilterOperator.GreaterThanOrEqual, "big"))));
        Assert.Empty(Matching(Filter(
            Rule(MediaLibrarySmartFilterField.ModifiedAtUtc, MediaLibrarySmartFilterOperator.GreaterThanOrEqual, "yesterday"))));
        // Contains on a numeric field matches nothing, even though "4000" is Song's size as text.
        Assert.Empty(Matching(Filter(
            Rule(MediaLibrarySmartFilterField.SizeBytes, MediaLibrarySmartFilterOperator.Contains, "4000"))));
    }
}

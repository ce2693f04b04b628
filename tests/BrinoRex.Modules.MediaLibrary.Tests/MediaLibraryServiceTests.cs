/*
 * Exercises the media library service over a test library: adding, replacing, removing and
 * restoring sources through preferences, and refusing bad arguments. It also covers classifying
 * and scanning local, removable, disabled, cloud, fixture and demo sources, and caching the last
 * snapshot so that a restarted service provider can read it back. Each test builds its own library
 * and disposes it at the end.
 */
using BrinoRex.App.CloudStorage;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.Modules.MediaLibrary.Tests;

public class MediaLibraryServiceTests
{
    [Fact]
    public async Task Sources_are_added_saved_removed_and_restored_from_preferences()
    {
        using var library = new TestLibrary();
        var service = library.Get<IMediaLibraryService>();

        // The name is trimmed: the returned source is called "Photos", as asserted below.
        var photos = await service.AddSourceAsync(MediaLibrarySource.Create(" Photos ", MediaLibrarySourceKind.LocalFolder, library.Root + "/photos"));
        await service.AddSourceAsync(MediaLibrarySource.Create("Music", MediaLibrarySourceKind.LocalFolder, library.Root + "/music"));
        // The same location again replaces the first source instead of adding a third, and goes last.
        await service.AddSourceAsync(MediaLibrarySource.Create("Photos again", MediaLibrarySourceKind.LocalFolder, library.Root + "/photos"));

        // Restart gives a second provider that reads the stored preferences, so the restored list
        // shows what was saved.
        using var restarted = library.Restart();
        var restored = await restarted.GetRequiredService<IMediaLibraryService>().GetSourcesAsync();
        Assert.Equal(["Music", "Photos again"], restored.Select(source => source.Name));
        Assert.Equal("Photos", photos.Name);

        // restored[1] is "Photos again"; removing it by id leaves only Music.
        await service.RemoveSourceAsync(restored[1].Id);
        Assert.Equal(["Music"], (await service.GetSourcesAsync()).Select(source => source.Name));
        await service.RemoveAllSourcesAsync();
        Assert.Empty(await service.GetSourcesAsync());
        Assert.NotEqual(photos.Id, restored[0].Id);
    }

    [Fact]
    public async Task Source_errors_are_refused_and_corrupt_preferences_fall_back_to_defaults()
    {
        using var library = new TestLibrary();
        var service = library.Get<IMediaLibraryService>();

        await Assert.ThrowsAsync<ArgumentNullException>(() => service.AddSourceAsync(null!));
        // A whitespace-only id is refused rather than treated as an unknown source.
        await Assert.ThrowsAsync<ArgumentException>(() => service.RemoveSourceAsync(" "));
        // Writes unparseable JSON straight into the sources key, bypassing the service.
        library.Preferences.Set("mediaLibrary.sources.v1", "{not json");
        Assert.Empty(await service.GetSourcesAsync());
        Assert.Null(await service.GetCachedSnapshotAsync());
    }

    [Fact]
    public async Task Scan_classifies_files_lists_folders_and_reports_unreadable_sources()
    {
        using var library = new TestLibrary();
        library.Write("media/Trips/beach.png", [1, 2, 3]);
        library.Write("media/Trips/Deep/notes.md", "# Notes");
        library.Write("media/song.mp3", [0]);
        library.Write("media/Program.cs", "class A {}");
        // .ts is read as video, not as source code: clip is the first item below.
        library.Write("media/clip.ts", [0]);
        // Unknown extensions, dot-prefixed files and everything inside dot-prefixed folders are
        // left out of the scan.
        library.Write("media/readme.unknownext", "skipped");
        library.Write("media/.hidden.png", [0]);
        library.Write("media/.secret/inside.png", [0]);
        var service = library.Get<IMediaLibraryService>();
        var media = await service.AddSourceAsync(MediaLibrarySource.Create("Media", MediaLibrarySourceKind.LocalFolder, Path.Combine(library.Root, "media")));
        await service.AddSourceAsync(MediaLibrarySource.Create("Gone", MediaLibrarySourceKind.RemovableFolder, Path.Combine(library.Root, "missing")));
        // Disabled, this source over media/Trips adds no items, so beach is listed once, from
        // Media.
        await service.AddSourceAsync(MediaLibrarySource.Create("Off", MediaLibrarySourceKind.LocalFolder, Path.Combine(library.Root, "media/Trips")) with { Enabled = false });

        var snapshot = await service.ScanAsync();

        // The order is exact, so this pins the order in which the scan returns items, not just the
        // set.
        Assert.Equal(
            ["clip:Video", "song:Audio", "beach:Picture", "notes:Text", "Program:Code"],
            snapshot.Items.Select(item => $"{item.Name}:{item.Kind}"));
        var notes = snapshot.Items.Single(item => item.Name == "notes");
        // Folder paths are relative to the source root with forward slashes; extensions are
        // upper-case without the dot.
        Assert.Equal(("Trips/Deep", "MD", TextMediaLibraryFileInfoProvider.Id), (notes.FolderPath, notes.Extension, notes.FileInfoProviderId));
        Assert.Equal(VideoMediaLibraryFileInfoProvider.Id, snapshot.Items[0].FileInfoProviderId);
        var folder = Assert.Single(snapshot.Folders, node => node.SourceId == media.Id);
        Assert.Contains(folder.Children, child => child.Name == "Trips" && child.Children.Any(deep => deep.Name == "Deep"));
        // Summaries follow the source order: the missing removable folder and the disabled one are
        // both Offline, told apart only by Detail.
        Assert.Equal(
            [MediaLibrarySourceStatus.Online, MediaLibrarySourceStatus.Offline, MediaLibrarySourceStatus.Offline],
            snapshot.Sources.Select(summary => summary.Status));
        Assert.Equal("Removable volume is not connected.", snapshot.Sources[1].Detail);
        Assert.Equal("Source disabled", snapshot.Sources[2].Detail);

        // A fresh provider reads the snapshot saved by the scan; its items keep their ids and are
        // marked as cached.
        var cached = await library.Restart().GetRequiredService<IMediaLibraryService>().GetCachedSnapshotAsync();
        Assert.NotNull(cached);
        Assert.Equal(snapshot.Items.Select(item => item.Id), cached.Items.Select(item => item.Id));
        Assert.All(cached.Items, item => Assert.True(item.IsCached));
    }

    [Fact]
    public async Task Resumed_scan_reads_again_a_source_it_could_not_read_or_that_was_disabled_since()
    {
        // Registers the stalled cloud provider used by the drive below, and cuts the per-source
        // scan timeout to one second.
        using var library = new TestLibrary(services => services
            .AddSingleton<ICloudStorageProviderRegistry>(new TestClouds.StalledCloud())
            .Configure<MediaLibraryOptions>(options => options.SourceScanTimeout = TimeSpan.FromSeconds(1)));
        library.Write("kept/beach.png", [1]);
        library.Write("card/song.mp3", [0]);
        var service = library.Get<IMediaLibraryService>();
        await service.AddSourceAsync(MediaLibrarySource.Create("Kept", MediaLibrarySourceKind.LocalFolder, Path.Combine(library.Root, "kept")));
        await service.AddSourceAsync(MediaLibrarySource.Create("Card", MediaLibrarySourceKind.RemovableFolder, Path.Combine(library.Root, "card")));
        // This full scan reads both folders, so the card's song is known before its folder is
        // deleted.
        await service.ScanAsync();
        await service.AddSourceAsync(MediaLibrarySource.Create("Drive", MediaLibrarySourceKind.CloudDrive, "cloud://stalled/me", providerId: "stalled", providerAccessKey: "me"));
        Directory.Delete(Path.Combine(library.Root, "card"), recursive: true);

        // The scan is stopped at the stalled drive, after Kept was read and the card was not.
        using (var stop = new CancellationTokenSource(TimeSpan.FromMilliseconds(500)))
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service.ScanAsync(stop.Token));
        var sources = await service.GetSourcesAsync();
        // Disables Kept, the first source, while keeping the others in their order.
        await service.SaveSourcesAsync([sources[0] with { Enabled = false }, .. sources.Skip(1)]);
        var snapshot = await service.ScanAsync();

        // Kept is Offline because it is disabled, the card because its folder is gone, and the
        // drive still reports Scanning when the scan returns.
        Assert.Equal(
            [MediaLibrarySourceStatus.Offline, MediaLibrarySourceStatus.Offline, MediaLibrarySourceStatus.Scanning],
            snapshot.Sources.Select(summary => summary.Status));
        // The card's song comes from the first full scan although its folder no longer exists,
        // while Kept's beach leaves with the disabled source.
        Assert.Equal(["song"], snapshot.Items.Select(item => item.Name));
    }

    [Fact]
    public async Task Fixture_source_writes_real_files_that_the_scan_lists()
    {
        using var library = new TestLibrary();
        // The factory writes twelve real files and returns a source for them.
        var fixture = await library.Get<IMediaLibraryFixtureSourceFactory>()
            .CreateFixtureSourceAsync(new MediaLibraryFixtureSourceRequest("Samples", ItemCount: 12));
        var service = library.Get<IMediaLibraryService>();
        await service.AddSourceAsync(MediaLibrarySource.CreateDemo());
        await service.AddSourceAsync(fixture);

        var sources = await service.GetSourcesAsync();
        var snapshot = await service.ScanAsync();

        // Adding the fixture source replaces the demo source.
        Assert.Equal([MediaLibrarySource.GeneratedFilesSourceId], sources.Select(source => source.Id));
        Assert.Equal(12, snapshot.Items.Count);
        // Order sorts enum values by their numbers, so this list follows the declaration order of
        // MediaLibraryKind.
        Assert.Equal(
            [MediaLibraryKind.Audio, MediaLibraryKind.Picture, MediaLibraryKind.Document, MediaLibraryKind.DiscImage, MediaLibraryKind.Text, MediaLibraryKind.Code, MediaLibraryKind.Project, MediaLibraryKind.Other],
            snapshot.Items.Select(item => item.Kind).Distinct().Order());
        var pdf = snapshot.Items.First(item => item.Extension == "PDF");
        var preview = await library.Get<IMediaLibraryFileInfoProviderRegistry>()
            .GetThumbnailAsync(new MediaLibraryThumbnailRequest(pdf, MediaLibraryPreviewSize.Medium, null));
        // Fixture files get a ready thumbnail marked as generated for the fixture, not fallback
        // artwork.
        Assert.Equal((MediaLibraryThumbnailState.Ready, MediaLibraryPreviewOrigin.GeneratedFixture), (preview.State, preview.Origin));
        // The fixture's WAV file is read as half a second long.
        Assert.Equal(TimeSpan.FromSeconds(0.5), snapshot.Items.First(item => item.Extension == "WAV").Duration);
    }

    [Fact]
    public async Task Demo_source_lists_virtual_items_with_generated_artwork()
    {
        using var library = new TestLibrary();
        var service = library.Get<IMediaLibraryService>();
        await service.AddSourceAsync(MediaLibrarySource.CreateDemo());

        var snapshot = await service.ScanAsync();

        // The demo source lists 24 virtual items, each routed to the demo provider.
        Assert.Equal(24, snapshot.Items.Count);
        Assert.All(snapshot.Items, item => Assert.Equal(DemoMediaLibraryFileInfoProvider.Id, item.FileInfoProviderId));
        var canyon = snapshot.Items.Single(item => item.Name == "Grand Canyon");
        var artwork = await library.Get<IMediaLibraryFileInfoProviderRegistry>()
            .GetThumbnailAsync(new MediaLibraryThumbnailRequest(canyon, MediaLibraryPreviewSize.Small, null));
        Assert.Contains("Grand Canyon", artwork.InlineSvgMarkup);
        // The demo artwork is drawn with the item's name and counts as real artwork, not fallback.
        Assert.False(artwork.IsFallback);
    }
}

using BrinoRex.App.CloudStorage;
using BrinoRex.Modules.MediaLibrary.Components.Pages;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.Modules.MediaLibrary.Tests;

public class PageModelTests : IAsyncLifetime
{
    private readonly TestLibrary _library = new(services => services.AddSingleton<ICloudStorageProviderRegistry>(new TestClouds.StalledCloud()));
    private MediaLibraryPageModel _model = null!;
    private string _mediaId = "";
    private string _otherId = "";

    public async Task InitializeAsync()
    {
        // Newest first: sunset, beach, song, readme, app.
        Write("media/Pictures/sunset.png", [1], 1);
        Write("media/Pictures/beach.png", [2], 2);
        Write("media/Music/song.mp3", [3], 3);
        Write("media/readme.md", "# Read me"u8.ToArray(), 4);
        Write("other/app.cs", "class App {}"u8.ToArray(), 5);
        var service = _library.Get<IMediaLibraryService>();
        _mediaId = (await service.AddSourceAsync(MediaLibrarySource.Create("Media", MediaLibrarySourceKind.LocalFolder, Path.Combine(_library.Root, "media")))).Id;
        _otherId = (await service.AddSourceAsync(MediaLibrarySource.Create("Other", MediaLibrarySourceKind.LocalFolder, Path.Combine(_library.Root, "other")))).Id;
        _model = await _library.OpenPageModelAsync();
    }

    public async Task DisposeAsync()
    {
        await _model.DisposeAsync();
        _library.Dispose();
    }

    [Fact]
    public async Task Clicks_select_one_item_ranges_and_toggles()
    {
        Assert.Equal(["sunset", "beach", "song", "readme", "app"], Visible());

        await Click("beach");
        await Click("readme", shift: true);
        Assert.Equal(["beach", "song", "readme"], Selected());
        Assert.True(_model.SelectionMode);
        await Click("song", ctrl: true);
        Assert.Equal(["beach", "readme"], Selected());
        await _model.SelectAllVisibleItemsAsync();
        Assert.Equal(5, _model.SelectedItemCount);
        await _model.ClearSelectedItemsAsync();
        Assert.Equal((0, false), (_model.SelectedItemCount, _model.SelectionMode));
    }

    [Fact]
    public void Search_kind_presets_and_scopes_narrow_the_visible_items()
    {
        _model.SetSearchText(" SUN ");
        Assert.Equal(["sunset"], Visible());
        _model.ClearFilters();
        _model.SetKindFilter(MediaLibraryKind.Picture);
        Assert.Equal(["sunset", "beach"], Visible());

        _model.RemovePresetFilter(MediaLibraryKind.Picture);
        Assert.Equal(5, _model.VisibleItemCount);
        Assert.DoesNotContain(_model.FilterTreeItems, row => row.Id == "media-library-filter-kind-Picture");
        _model.RestorePresetFilters();
        Assert.Contains(_model.FilterTreeItems, row => row.Id == "media-library-filter-kind-Picture");

        _model.SelectSource(_otherId);
        Assert.Equal(["app"], Visible());
        _model.SelectFolder(_mediaId, "/Pictures/");
        Assert.Equal(["sunset", "beach"], Visible());
        Assert.True(_model.FolderTreeItems.Single().Children.Single(folder => folder.Text == "Pictures").IsSelected);
        Assert.Equal("Media / Pictures", _model.SelectionSummary);
    }

    [Fact]
    public void Smart_filter_is_created_edited_applied_and_removed()
    {
        _model.OpenCreateFilterDialog();
        _model.SaveFilter();
        Assert.Equal("Enter a name for the filter.", _model.FilterEditorError);

        _model.FilterEditorName = "Shore";
        _model.FilterEditorKeyword = "bea";
        _model.SaveFilter();
        Assert.Equal(["beach"], Visible());
        var filter = _model.FilterTreeItems.Single(row => row.Text == "Shore");

        _model.OpenEditFilterDialog(((MediaLibraryPageModel.SourceTreeNode)filter.Data!).SmartFilterId!);
        Assert.Equal("bea", _model.FilterEditorKeyword);
        _model.FilterEditorKeyword = "";
        _model.SetFilterEditorKind(MediaLibraryKind.Audio);
        _model.SaveFilter();
        Assert.Equal(["song"], Visible());

        _model.RemoveSmartFilter(((MediaLibraryPageModel.SourceTreeNode)filter.Data!).SmartFilterId!);
        Assert.Equal(5, _model.VisibleItemCount);
        Assert.DoesNotContain(_model.FilterTreeItems, row => row.Text == "Shore");
    }

    [Fact]
    public async Task Add_source_form_adds_scans_refuses_blank_and_saves_edits_in_place()
    {
        Write("more/clip.mp4", [0], 0);
        _model.OpenAddSourceDialog();
        await _model.AddSourceAsync();
        Assert.Equal("Enter a location for the source.", _model.AddSourceError);

        await _model.AddLocalSourceAsync(Path.Combine(_library.Root, "more"));
        Assert.False(_model.IsAddSourceOpen);
        Assert.Equal(["Media", "Other", "more"], _model.Sources.Select(summary => summary.Source.Name));
        Assert.Equal("clip", Visible()[0]);

        _model.OpenEditSourceDialog(_otherId);
        _model.NewSourceName = "Code";
        await _model.AddSourceAsync();
        Assert.Equal(["Media", "Code", "more"], _model.Sources.Select(summary => summary.Source.Name));
        Assert.Equal(_otherId, _model.Sources[1].Source.Id);
    }

    [Fact]
    public async Task Sources_are_disabled_enabled_and_removed_after_confirmation()
    {
        await _model.ToggleSourceEnabledAsync(_otherId);
        Assert.Equal((MediaLibrarySourceStatus.Offline, 4), (_model.Sources[1].Status, _model.VisibleItemCount));
        await _model.ToggleSourceEnabledAsync(_otherId);
        Assert.Equal(5, _model.VisibleItemCount);

        _model.RequestRemoveSource(_otherId);
        Assert.True(_model.IsRemoveSourceConfirmOpen);
        _model.CancelRemoveSource();
        Assert.Equal(2, _model.SourceCount);
        _model.RequestRemoveSource(_otherId);
        await _model.ConfirmRemoveSourceAsync();
        Assert.Equal(["Media"], _model.Sources.Select(summary => summary.Source.Name));

        _model.RequestRemoveAllSources();
        _model.CancelRemoveAllSources();
        Assert.Equal(1, _model.SourceCount);
        _model.RequestRemoveAllSources();
        await _model.ConfirmRemoveAllSourcesAsync();
        Assert.Equal((0, 0, false), (_model.SourceCount, _model.VisibleItemCount, _model.IsRemoveAllSourcesConfirmOpen));
        Assert.Empty(await _library.Get<IMediaLibraryService>().GetSourcesAsync());
    }

    [Fact]
    public async Task Stopping_a_scan_restores_what_was_shown()
    {
        await _library.Get<IMediaLibraryService>().AddSourceAsync(
            MediaLibrarySource.Create("Drive", MediaLibrarySourceKind.CloudDrive, "cloud://stalled/me", providerId: "stalled", providerAccessKey: "me"));

        var refresh = _model.RefreshLibraryAsync();
        await TestLibrary.WaitUntilAsync(() => _model.IsLoading && _model.Sources.Count == 3);
        await _model.StopScanAsync();
        await refresh;

        Assert.False(_model.IsLoading);
        Assert.Equal(["Media", "Other"], _model.Sources.Select(summary => summary.Source.Name));
        Assert.Equal(5, _model.VisibleItemCount);
    }

    [Fact]
    public async Task Player_loads_text_marks_long_text_truncated_and_steps_through_the_selection()
    {
        await _model.PreviewItemAsync(Item("readme"));
        Assert.Equal(("# Read me", false), (_model.ItemTextPreviewContent, _model.ItemTextPreviewTruncated));

        Write("media/long.txt", System.Text.Encoding.UTF8.GetBytes(new string('x', 300_000)), 0);
        await _model.RefreshLibraryAsync();
        await _model.PreviewItemAsync(Item("long"));
        Assert.Equal((256 * 1024, true), (_model.ItemTextPreviewContent!.Length, _model.ItemTextPreviewTruncated));

        await Click("sunset");
        await Click("song", shift: true);
        await _model.PreviewSelectedItemsAsync();
        Assert.Equal(("sunset", false, true), (_model.ItemPlayerItem!.Name, _model.CanPreviewPreviousItem, _model.CanPreviewNextItem));
        await _model.PreviewNextItemAsync();
        await _model.PreviewNextItemAsync();
        Assert.Equal(("song", false), (_model.ItemPlayerItem!.Name, _model.CanPreviewNextItem));
        await _model.PreviewPreviousItemAsync();
        Assert.Equal("beach", _model.ItemPlayerItem!.Name);
    }

    [Fact]
    public async Task Favourites_toggle_and_renew_the_visible_list()
    {
        var version = _model.VisibleItemsVersion;

        await _model.ToggleFavoriteAsync(Item("song"));
        Assert.True(_model.IsFavorite(Item("song").Id));
        await _model.ToggleFavoriteByIdAsync(Item("song").Id);

        Assert.Equal((false, 0, version + 2), (_model.IsFavorite(Item("song").Id), _model.FavoriteItemCount, _model.VisibleItemsVersion));
    }

    private MediaLibraryItem Item(string name) => _model.VisibleItems.Single(item => item.Name == name);

    private string[] Visible() => _model.VisibleItems.Select(item => item.Name).ToArray();

    private string[] Selected() => _model.VisibleItems.Where(_model.IsItemSelected).Select(item => item.Name).ToArray();

    private Task Click(string name, bool shift = false, bool ctrl = false) =>
        _model.SelectItemAsync(new MediaLibraryItemSelectionRequest(Item(name), _model.GetVisibleItemIndex(Item(name).Id), shift, ctrl, false));

    private void Write(string relativePath, byte[] content, int minutesAgo) =>
        File.SetLastWriteTimeUtc(_library.Write(relativePath, content), DateTime.UtcNow.AddMinutes(-minutesAgo));
}

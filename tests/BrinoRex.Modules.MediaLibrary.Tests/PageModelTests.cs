/*
 * Drives the media library page model directly, without rendering, over two local sources whose
 * five files have staggered write times. Each test gets a fresh library and model, and
 * DisposeAsync disposes the model before the library it reads from.
 */
using BrinoRex.Modules.MediaLibrary.Components.Pages;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;

namespace BrinoRex.Modules.MediaLibrary.Tests;

public class PageModelTests : IAsyncLifetime
{
    private readonly TestLibrary _library = new();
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
    public void Search_kind_presets_and_scopes_narrow_the_visible_items()
    {
        // Search text is trimmed and matched without case, so " SUN " finds only sunset.
        _model.SetSearchText(" SUN ");
        Assert.Equal(["sunset"], Visible());
        _model.ClearFilters();
        _model.SetKindFilter(MediaLibraryKind.Picture);
        Assert.Equal(["sunset", "beach"], Visible());

        // Removing the active preset Picture filter also clears it: all five items show again, and
        // its tree row is gone until presets are restored.
        _model.RemovePresetFilter(MediaLibraryKind.Picture);
        Assert.Equal(5, _model.VisibleItemCount);
        Assert.DoesNotContain(_model.FilterTreeItems, row => row.Id == "media-library-filter-kind-Picture");
        _model.RestorePresetFilters();
        Assert.Contains(_model.FilterTreeItems, row => row.Id == "media-library-filter-kind-Picture");

        _model.SelectSource(_otherId);
        Assert.Equal(["app"], Visible());
        // Folder paths are accepted with leading and trailing slashes; the tree then marks
        // Pictures selected under the Media source.
        _model.SelectFolder(_mediaId, "/Pictures/");
        Assert.Equal(["sunset", "beach"], Visible());
        Assert.True(_model.FolderTreeItems.Single().Children.Single(folder => folder.Text == "Pictures").IsSelected);
        Assert.Equal("Media / Pictures", _model.SelectionSummary);
    }

    private string[] Visible() => _model.VisibleItems.Select(item => item.Name).ToArray();

    private void Write(string relativePath, byte[] content, int minutesAgo) =>
        File.SetLastWriteTimeUtc(_library.Write(relativePath, content), DateTime.UtcNow.AddMinutes(-minutesAgo));
}

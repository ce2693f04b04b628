/*
 * Renders the media library page with bUnit over one local folder holding a picture and a Markdown
 * note, and works it only through its controls: menus, dialogs, search, filters, selection, view
 * switch, player and scan stop. Each test gets a fresh context and library, and InitializeAsync
 * waits until both items and their background previews are shown before any test clicks. The
 * helpers at the end find elements by data attributes, ARIA labels or button text, and
 * WaitForItems checks the exact visible item names in order.
 */
using AngleSharp.Dom;
using Bunit;
using BrinoRex.App.CloudStorage;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Page = BrinoRex.Modules.MediaLibrary.Components.Pages.MediaLibrary;

namespace BrinoRex.Modules.MediaLibrary.Tests;

/// <summary>
/// The page rendered with the module's registration over a folder the test makes, used through
/// its controls.
/// </summary>
public class PageTests : BunitContext, IAsyncLifetime
{
    /// <summary>
    /// Every test gets the stalled cloud registry, which only the stop-scan test uses through its
    /// drive source.
    /// </summary>
    private readonly TestLibrary _library = new(services => services.AddSingleton<ICloudStorageProviderRegistry>(new TestClouds.StalledCloud()));
    private IRenderedComponent<Page> _page = null!;

    public async Task InitializeAsync()
    {
        _library.Write("media/Pictures/beach.png", [1]);
        _library.Write("media/notes.md", "# Notes\n\nHello");
        // Setting beach an hour back makes notes the newest, so the items list as notes then
        // beach.
        File.SetLastWriteTimeUtc(Path.Combine(_library.Root, "media/Pictures/beach.png"), DateTime.UtcNow.AddHours(-1));
        await _library.Get<IMediaLibraryService>().AddSourceAsync(MediaLibrarySource.Create("Media", MediaLibrarySourceKind.LocalFolder, Path.Combine(_library.Root, "media")));
        // Adds the library's services to bUnit's container, so the page resolves the same service
        // the source was added to.
        _library.Register(Services);
        // Loose mode lets unplanned JavaScript interop calls return defaults instead of failing
        // the render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        _page = Render<Page>();
        WaitForItems("notes", "beach");
        // Interactions start once the background thumbnails are in, so no render runs between a
        // lookup and its click.
        _page.WaitForAssertion(() => Assert.Equal("2", _page.Find("[data-media-library-page]").GetAttribute("data-media-library-preview-result-count")), TimeSpan.FromSeconds(5));
    }

    /// <summary>
    /// Implemented explicitly because BunitContext has its own DisposeAsync; the context is
    /// disposed first, so the page is gone before its library is disposed.
    /// </summary>
    async Task IAsyncLifetime.DisposeAsync()
    {
        await base.DisposeAsync();
        _library.Dispose();
    }

    [Fact]
    public async Task Page_lists_the_folder_items_newest_first_with_their_source()
    {
        // The badge counts both items of the one source.
        Assert.Equal("2 items", _page.Find(".sx-badge").TextContent);
        // Finds the sources tree row for the local folder, then checks its name and its Online
        // status attribute.
        var source = _page.Find("[data-media-library-tree=sources][data-media-library-source-kind=LocalFolder]");
        Assert.Contains("Media", source.TextContent);
        Assert.Equal("Online", source.GetAttribute("data-media-library-source-status"));
    }

    [Fact]
    public async Task Add_source_dialog_refuses_an_empty_location_then_adds_and_scans_the_folder()
    {
        _library.Write("more/clip.mp4", [0]);
        await Click("[data-media-library-action=add-source]");
        await Button("Add").ClickAsync(new());
        // An empty location keeps the dialog open with a message.
        Assert.Contains("Enter a location for the source.", _page.Find("[role=dialog]").TextContent);

        await _page.Find("[role=dialog] input[aria-label=Location]").ChangeAsync(Path.Combine(_library.Root, "more"));
        await Button("Add").ClickAsync(new());

        // The new source's clip was written last, so it is the newest and lists first.
        WaitForItems("clip", "notes", "beach");
        Assert.Empty(_page.FindAll("[role=dialog]"));

        // An edit keeps the source's id and place.
        var id = SourceRow().GetAttribute("data-media-library-source-id");
        await SourceMenu("Edit source");
        await _page.Find("[role=dialog] input[aria-label=Name]").ChangeAsync("Photos");
        await Button("Save").ClickAsync(new());
        // SourceRow takes the first local-folder row, so the same id there and still two local
        // rows mean the edit renamed the source in place instead of adding one.
        _page.WaitForAssertion(() => Assert.Equal((id, "Photos", 2), (SourceRow().GetAttribute("data-media-library-source-id"), SourceRow().QuerySelector(".sx-tree-item")!.TextContent.Trim(), _page.FindAll("[data-media-library-source-kind=LocalFolder]").Count)));
    }

    [Fact]
    public async Task Typing_in_the_search_box_narrows_the_items()
    {
        // Matching ignores case: "BEA" finds beach.
        await _page.Find(".media-library-navbar-search input").InputAsync(new ChangeEventArgs { Value = "BEA" });

        WaitForItems("beach");
    }

    [Fact]
    public async Task Kind_filter_row_shows_only_that_kind()
    {
        // Clicks the tree item inside the row, not the row itself.
        await Click("[data-media-library-filter-id='kind:Picture'] .sx-tree-item");

        WaitForItems("beach");
        // The row also reports itself selected through a data attribute.
        Assert.Equal("true", _page.Find("[data-media-library-filter-id='kind:Picture']").GetAttribute("data-media-library-filter-selected"));
    }

    [Fact]
    public async Task Smart_filter_editor_creates_and_applies_a_filter()
    {
        await Click("[data-media-library-action=create-filter]");
        await Button("Create").ClickAsync(new());
        Assert.Contains("Enter a name for the filter.", _page.Find("[role=dialog]").TextContent);

        await _page.Find("[role=dialog] input[aria-label='Filter name']").ChangeAsync("Notes");
        // "not" matches only notes, so applying the filter leaves one item.
        await _page.Find("[role=dialog] input[aria-label='Name contains']").ChangeAsync("not");
        await Button("Create").ClickAsync(new());

        WaitForItems("notes");
        Assert.Contains(_page.FindAll("[data-media-library-filter-kind=smart]"), row => row.TextContent.Contains("Notes"));

        // FilterMenu opens the first smart filter's menu, which here is the one just created.
        await FilterMenu("Edit filter");
        await _page.Find("[role=dialog] input[aria-label='Name contains']").ChangeAsync("bea");
        await Button("Save").ClickAsync(new());
        WaitForItems("beach");
        await FilterMenu("Delete filter");
        Assert.Empty(_page.FindAll("[data-media-library-filter-kind=smart]"));
        // Deleting the applied filter brings back all items.
        WaitForItems("notes", "beach");
    }

    [Fact]
    public async Task Source_properties_show_the_source_location_and_status()
    {
        await SourceMenu("Source properties");

        var dialog = _page.Find("[role=dialog]");
        Assert.Contains(Path.Combine(_library.Root, "media"), dialog.TextContent);
        Assert.Contains("Online", dialog.TextContent);
    }

    [Fact]
    public async Task Disabled_source_hides_its_items_and_removing_it_after_confirmation_empties_the_library()
    {
        // A disabled source stays listed but turns Offline, and its items leave the grid.
        await SourceMenu("Disable");
        _page.WaitForAssertion(() => Assert.Equal("Offline", SourceRow().GetAttribute("data-media-library-source-status")));
        WaitForItems();
        await SourceMenu("Enable");
        WaitForItems("notes", "beach");

        await SourceMenu("Remove");
        Assert.Contains("Remove Media from the library?", _page.Find("[role=dialog]").TextContent);
        await Button("Remove source").ClickAsync(new());

        // With no sources left, the page shows its empty state with an Add source button.
        _page.WaitForAssertion(() => Assert.Equal("Add source", _page.Find(".media-library-state button").TextContent.Trim()));
        Assert.Empty(_page.FindAll("[data-media-library-item]"));
        Assert.Empty(await _library.Get<IMediaLibraryService>().GetSourcesAsync());
    }

    [Fact]
    public async Task Remove_all_can_be_cancelled_or_confirmed()
    {
        await Click("[data-media-library-source-id=all] [aria-haspopup=menu]");
        // The menu item and the confirming button share this text, so the selectors tell them
        // apart.
        await Button("Remove all sources", "[role=menuitem]").ClickAsync(new());
        // The dialog states how many sources go, here the single Media source.
        Assert.Contains("Remove all 1 sources", _page.Find("[role=dialog]").TextContent);
        await Button("Keep sources").ClickAsync(new());

        Assert.Empty(_page.FindAll("[role=dialog]"));
        WaitForItems("notes", "beach");

        await Click("[data-media-library-source-id=all] [aria-haspopup=menu]");
        await Button("Remove all sources", "[role=menuitem]").ClickAsync(new());
        await Button("Remove all sources", "[role=dialog] button").ClickAsync(new());
        WaitForItems();
        Assert.Empty(await _library.Get<IMediaLibraryService>().GetSourcesAsync());
    }

    [Fact]
    public async Task View_switch_shows_the_items_as_a_list_and_back()
    {
        await Click("[data-media-library-action=show-list-view]");
        // In list view every item row carries the list marker, checked for all rows.
        _page.WaitForAssertion(() => Assert.All(_page.FindAll("[data-media-library-item]"), item => Assert.Equal("list", item.GetAttribute("data-media-library-view"))));

        await Click("[data-media-library-action=show-grid-view]");
        _page.WaitForAssertion(() => Assert.Equal("grid", _page.Find("[data-media-library-item]").GetAttribute("data-media-library-view")));
    }

    [Fact]
    public async Task Shift_click_selects_the_range_ctrl_click_toggles_and_keys_select_all_or_none()
    {
        // Shift-click selects from the last clicked item to this one, here both items.
        await Select("notes");
        await Select("beach", shift: true);

        Assert.All(_page.FindAll("[data-media-library-item]"), item => Assert.Equal("true", item.GetAttribute("data-media-library-selected")));
        Assert.Equal("2 selected", _page.Find(".media-library-selection-summary").TextContent);

        // Ctrl-click toggles only notes off; Ctrl+A on the viewport selects all again, and Escape
        // clears the selection.
        await Select("notes", ctrl: true);
        Assert.Equal(("false", "1 selected"), (Item("notes").GetAttribute("data-media-library-selected"), _page.Find(".media-library-selection-summary").TextContent));
        await _page.Find("[data-media-library-virtual-viewport]").KeyDownAsync(new KeyboardEventArgs { Key = "a", CtrlKey = true });
        Assert.Equal("2 selected", _page.Find(".media-library-selection-summary").TextContent);
        await _page.Find("[data-media-library-virtual-viewport]").KeyDownAsync(new KeyboardEventArgs { Key = "Escape" });
        Assert.Equal("0 selected", _page.Find(".media-library-selection-summary").TextContent);
    }

    [Fact]
    public async Task Favourite_button_marks_the_item()
    {
        await Item("beach").QuerySelector("[data-media-library-action=toggle-favorite]")!.ClickAsync(new());

        _page.WaitForAssertion(() => Assert.Equal("true", Item("beach").QuerySelector("[data-media-library-action=toggle-favorite]")!.GetAttribute("aria-pressed")));
        // The page counts favourites on its root element.
        Assert.Equal("1", _page.Find("[data-media-library-page]").GetAttribute("data-media-library-favorite-count"));
    }

    [Fact]
    public async Task Item_properties_show_the_file_details()
    {
        await Item("notes").QuerySelector("[aria-haspopup=menu]")!.ClickAsync(new());
        await Button("Properties", "[role=menuitem]").ClickAsync(new());

        var dialog = _page.WaitForElement("[role=dialog]");
        Assert.Contains(Path.Combine(_library.Root, "media", "notes.md"), dialog.TextContent);
        // The Markdown note is reported with the text/markdown MIME type.
        Assert.Contains("text/markdown", dialog.TextContent);
    }

    [Fact]
    public async Task Player_shows_text_marks_long_text_truncated_and_steps_through_the_selection()
    {
        // A 300,000-character file is long enough for the player to show only its start.
        _library.Write("media/long.txt", new string('x', 300_000));
        // The file is written after the first scan, so the refresh must scan again to list it.
        await Click("[data-media-library-action=refresh-library]");
        WaitForItems("long", "notes", "beach");
        await Item("long").QuerySelector("[data-media-library-action=preview-item]")!.ClickAsync(new());
        _page.WaitForAssertion(() => Assert.Contains("Only the start of the file is shown.", _page.Find("[role=dialog]").TextContent));

        await Select("notes");
        await Select("beach", shift: true);
        // The player opens on the first selected item, and next and previous step through the
        // selection in list order.
        await Click("[data-media-library-action=preview-selection]");

        _page.WaitForAssertion(() => Assert.Contains("# Notes", _page.Find("[data-media-library-text-preview]").TextContent));
        await Click("[data-media-library-player-action=next-item]");

        _page.WaitForAssertion(() => Assert.Equal("beach", _page.Find("[role=dialog] .sx-dialog-title").TextContent));
        await Click("[data-media-library-player-action=previous-item]");
        _page.WaitForAssertion(() => Assert.Equal("notes", _page.Find("[role=dialog] .sx-dialog-title").TextContent));
    }

    [Fact]
    public async Task Stop_scan_ends_a_stalled_scan_and_keeps_the_items()
    {
        // Adds the stalled drive through the service rather than the dialog, so the refresh below
        // is the scan that meets it.
        await _library.Get<IMediaLibraryService>().AddSourceAsync(
            MediaLibrarySource.Create("Drive", MediaLibrarySourceKind.CloudDrive, "cloud://stalled/me", providerId: "stalled", providerAccessKey: "me"));
        // The refresh click completes only when its scan ends.
        var refresh = _page.Find("[data-media-library-action=refresh-library]").ClickAsync(new());

        await _page.WaitForElementAsync(".media-library-inline-scan button");
        await Button("Stop scan").ClickAsync(new());
        await refresh;

        // Stopping leaves the earlier items in place and clears the scan-active flag.
        _page.WaitForAssertion(() => Assert.Equal("false", _page.Find("[data-media-library-content-region]").GetAttribute("data-media-library-scan-active")));
        WaitForItems("notes", "beach");
    }

    private IElement SourceRow() => _page.Find("[data-media-library-tree=sources][data-media-library-source-kind=LocalFolder]");

    /// <summary>
    /// The name goes into a single-quoted attribute selector, so item names must not contain a
    /// single quote.
    /// </summary>
    private IElement Item(string name) => _page.Find($"[data-media-library-item][aria-label='{name}']");

    /// <summary>
    /// Clicks the item's select control, passing the Shift and Ctrl states to the page's range and
    /// toggle rules.
    /// </summary>
    private Task Select(string name, bool shift = false, bool ctrl = false) =>
        Item(name).QuerySelector("[data-media-library-action=select-item]")!.ClickAsync(new MouseEventArgs { ShiftKey = shift, CtrlKey = ctrl });

    private Task Click(string selector) => _page.Find(selector).ClickAsync(new());

    /// <summary>
    /// Returns the first element under the selector whose trimmed text or aria-label equals the
    /// text; First throws when none matches.
    /// </summary>
    private IElement Button(string text, string selector = "button") =>
        _page.FindAll(selector).First(button => button.TextContent.Trim() == text || button.GetAttribute("aria-label") == text);

    /// <summary>
    /// Opens the first local-folder source's menu and clicks the named menu item.
    /// </summary>
    private async Task SourceMenu(string text)
    {
        await SourceRow().QuerySelector("[aria-haspopup=menu]")!.ClickAsync(new());
        await Button(text, "[role=menuitem]").ClickAsync(new());
    }

    private async Task FilterMenu(string text)
    {
        await Click("[data-media-library-filter-kind=smart] [aria-haspopup=menu]");
        await Button(text, "[data-media-library-filter-kind=smart] [role=menuitem]").ClickAsync(new());
    }

    /// <summary>
    /// Compares aria-labels in order and retries for up to five seconds; with no names it waits for
    /// an empty list.
    /// </summary>
    private void WaitForItems(params string[] names) =>
        _page.WaitForAssertion(
            () => Assert.Equal(names, _page.FindAll("[data-media-library-item]").Select(item => item.GetAttribute("aria-label"))),
            TimeSpan.FromSeconds(5));
}

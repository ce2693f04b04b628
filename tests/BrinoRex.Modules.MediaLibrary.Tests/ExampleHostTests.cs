/*
 * Starts the example web host in memory with its preferences file moved into a temporary folder,
 * and registers that folder as a library source through the host's own services. It then checks
 * over HTTP that the page, the module script and a generated preview file are served, including a
 * byte range and a 404 for an unknown asset.
 */
using System.Net;
using System.Net.Http.Headers;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.Modules.MediaLibrary.Tests;

public class ExampleHostTests
{
    [Fact]
    public async Task Host_serves_the_page_the_module_script_and_registered_preview_files()
    {
        var root = Directory.CreateTempSubdirectory("media-library-host-").FullName;
        Directory.CreateDirectory(Path.Combine(root, "media"));
        File.WriteAllText(Path.Combine(root, "media", "notes.txt"), "served by the host");
        await using var factory = new WebApplicationFactory<Program>()
            .WithWebHostBuilder(host => host.UseSetting("MediaLibraryHost:PreferencesFile", Path.Combine(root, "preferences.json")));
        var client = factory.CreateClient();
        var library = factory.Services.GetRequiredService<IMediaLibraryService>();
        await library.AddSourceAsync(MediaLibrarySource.Create("Notes", MediaLibrarySourceKind.LocalFolder, Path.Combine(root, "media")));
        var notes = Assert.Single((await library.ScanAsync()).Items);
        var preview = await factory.Services.GetRequiredService<IMediaLibraryFileInfoProviderRegistry>()
            .GetPreviewAsync(new MediaLibraryPreviewRequest(notes, MediaLibraryPreviewSize.Medium, null));

        Assert.Contains("data-media-library-page", await client.GetStringAsync("/media-library"));
        Assert.Contains("export function togglePlayback", await client.GetStringAsync("/_content/BrinoRex.Modules.MediaLibrary/js/media-library-player.js"));
        // The preview's Uri is a file URI; its local path gives the bytes that the web route must
        // return unchanged.
        var file = File.ReadAllBytes(new Uri(preview.Uri!).LocalPath);
        var svg = await client.GetAsync(preview.WebUri);
        Assert.Equal("image/svg+xml", svg.Content.Headers.ContentType?.MediaType);
        Assert.Equal(file, await svg.Content.ReadAsByteArrayAsync());
        // The range 4-7 is inclusive, so the expected body is the four bytes file[4..8] with
        // status 206.
        var part = await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, preview.WebUri) { Headers = { Range = new RangeHeaderValue(4, 7) } });
        Assert.Equal(HttpStatusCode.PartialContent, part.StatusCode);
        Assert.Equal(file[4..8], await part.Content.ReadAsByteArrayAsync());
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/media-library-assets/unknown/file.svg")).StatusCode);
        Directory.Delete(root, recursive: true);
    }
}

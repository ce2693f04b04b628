/*
 * Builds the media library module's service container over a new temp folder, with in-memory
 * preferences shared by every container it builds. Register adds the host's preferences and
 * localizer, then the module, then any extra configuration. Tests write files under Root, resolve
 * services with Get, and poll with WaitUntilAsync. OpenPageModelAsync waits until the page model
 * lists every source and none is Ready or Scanning. Dispose disposes the first provider and
 * deletes the folder.
 */
using BrinoRex.Core;
using BrinoRex.Modules.MediaLibrary.App;
using BrinoRex.Modules.MediaLibrary.Components.Pages;
using BrinoRex.Modules.MediaLibrary.Localization;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.Modules.MediaLibrary.Tests;

/// <summary>
/// A temp folder for the test's files and the module's services joined by its own registration.
/// </summary>
public sealed class TestLibrary : IDisposable
{
    private readonly Action<IServiceCollection>? _configure;

    public TestLibrary(Action<IServiceCollection>? configure = null)
    {
        // Each instance gets its own uniquely named folder, so tests never share files.
        Root = Directory.CreateTempSubdirectory("media-library-test-").FullName;
        Preferences = new MemoryUserPreferences();
        _configure = configure;
        // Build runs last because Register reads Root, Preferences and _configure.
        Services = Build();
    }

    public string Root { get; }

    public MemoryUserPreferences Preferences { get; }

    public ServiceProvider Services { get; }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public string Write(string relativePath, string text) => Write(relativePath, System.Text.Encoding.UTF8.GetBytes(text));

    public string Write(string relativePath, byte[] content)
    {
        var path = Path.Combine(Root, relativePath);
        // Creates any missing parent folders, so nested relative paths such as "a/b.txt" can be
        // written.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, content);
        return path;
    }

    /// <summary>A second set of services over the same preferences, as after a restart.</summary>
    public ServiceProvider Restart() => Build();

    /// <summary>A page model as the registration builds it, initialised and done with its first scan.</summary>
    public async Task<MediaLibraryPageModel> OpenPageModelAsync()
    {
        var model = Get<MediaLibraryPageModel>();
        // The source count is read first, so the wait below knows how many summaries to expect.
        var sourceCount = (await Get<IMediaLibraryService>().GetSourcesAsync()).Count;
        await model.InitializeAsync();
        await WaitUntilAsync(() => model.Sources.Count == sourceCount && IsSettled(model));
        return model;
    }

    public static bool IsSettled(MediaLibraryPageModel model) =>
        !model.IsLoading && model.Sources.All(summary => summary.Status is not (MediaLibrarySourceStatus.Ready or MediaLibrarySourceStatus.Scanning));

    public static async Task WaitUntilAsync(Func<bool> condition)
    {
        // The condition is checked before the deadline, so a condition that already holds returns
        // at once. Otherwise the method polls every 10 ms for up to 10 seconds.
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException("The condition did not hold within 10 seconds.");
            await Task.Delay(10);
        }
    }

    public void Dispose()
    {
        // Disposal blocks until the services are released, before the folder they may use is
        // deleted.
        Services.DisposeAsync().AsTask().GetAwaiter().GetResult();
        Directory.Delete(Root, recursive: true);
    }

    /// <summary>The host's part: preferences, the localizer over the module's strings, the module.</summary>
    public IServiceCollection Register(IServiceCollection services)
    {
        services
            .AddSingleton<IUserPreferences>(Preferences)
            .AddSingleton<IBrinoRexLocalizer>(new ResourceBrinoRexLocalizer(MediaLibraryStrings.ResourceManager))
            .AddMediaLibrary(options => options.FixtureRootPath = Path.Combine(Root, "fixture", MediaLibrarySource.GeneratedFilesSourceId));
        // Runs after the module's registrations, so a service it adds again is the one
        // GetRequiredService resolves, because the last registration wins.
        _configure?.Invoke(services);
        return services;
    }

    private ServiceProvider Build() => Register(new ServiceCollection()).BuildServiceProvider();
}

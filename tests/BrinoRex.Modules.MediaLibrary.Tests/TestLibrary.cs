using BrinoRex.Core;
using BrinoRex.Modules.MediaLibrary.App;
using BrinoRex.Modules.MediaLibrary.Localization;
using BrinoRex.Modules.MediaLibrary.Services;
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.Modules.MediaLibrary.Tests;

/// <summary>
/// A temp folder for the test's files and the module's services joined by its own registration.
/// </summary>
public sealed class TestLibrary : IDisposable
{
    public TestLibrary(MemoryUserPreferences? preferences = null)
    {
        Root = Directory.CreateTempSubdirectory("media-library-test-").FullName;
        Preferences = preferences ?? new MemoryUserPreferences();
        Services = Build(Preferences, Root);
    }

    public string Root { get; }

    public MemoryUserPreferences Preferences { get; }

    public ServiceProvider Services { get; }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public string Write(string relativePath, string text) => Write(relativePath, System.Text.Encoding.UTF8.GetBytes(text));

    public string Write(string relativePath, byte[] content)
    {
        var path = Path.Combine(Root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, content);
        return path;
    }

    /// <summary>A second set of services over the same preferences, as after a restart.</summary>
    public ServiceProvider Restart() => Build(Preferences, Root);

    public void Dispose()
    {
        Services.Dispose();
        Directory.Delete(Root, recursive: true);
    }

    private static ServiceProvider Build(IUserPreferences preferences, string root) =>
        new ServiceCollection()
            .AddSingleton(preferences)
            .AddSingleton<IBrinoRexLocalizer>(new ResourceBrinoRexLocalizer(MediaLibraryStrings.ResourceManager))
            .AddMediaLibrary(options => options.FixtureRootPath = Path.Combine(root, "fixture", MediaLibrary.Models.MediaLibrarySource.GeneratedFilesSourceId))
            .BuildServiceProvider();
}

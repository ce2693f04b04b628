// Stand-in for the host's native folder services (BrinoRex.Core.Maui). The folder picker returns a
// folder named by a setting, or null (cancelled) when none is set; the access scope grants nothing
// and releases nothing, since plain file access needs no scope here.
namespace BrinoRex.Core.Maui;

public interface IMauiFolderPicker
{
    Task<MauiFolderPickerResult?> PickFolderAsync(MauiFolderPickerOptions options);
}

public sealed record MauiFolderPickerOptions(
    string? InitialLocation,
    string? AccessToken,
    string? ProviderId,
    string? StableSourceKey,
    string? ProviderContainer,
    string? ProviderAccount,
    string? ProviderRootRelativePath,
    string Title);

public sealed record MauiFolderPickerResult(string Path)
{
    public string? AccessToken { get; init; }
    public string? ProviderId { get; init; }
    public string? StableSourceKey { get; init; }
    public string? ProviderContainer { get; init; }
    public string? ProviderAccount { get; init; }
    public string? ProviderRootRelativePath { get; init; }
    public string? NativeIdentifier { get; init; }
    public string? DisplayName { get; init; }
}

public sealed class SettingFolderPicker(string? folder) : IMauiFolderPicker
{
    public Task<MauiFolderPickerResult?> PickFolderAsync(MauiFolderPickerOptions options) =>
        Task.FromResult(string.IsNullOrWhiteSpace(folder)
            ? null
            : new MauiFolderPickerResult(folder) { DisplayName = System.IO.Path.GetFileName(folder.TrimEnd('/', '\\')) });
}

public interface IMauiFolderAccessScopeService
{
    IDisposable Enter(MauiFolderAccessTarget target);
}

public sealed record MauiFolderAccessTarget(string Path, string? AccessToken);

public sealed class UnscopedFolderAccessService : IMauiFolderAccessScopeService
{
    public IDisposable Enter(MauiFolderAccessTarget target) => new Scope();

    private sealed class Scope : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

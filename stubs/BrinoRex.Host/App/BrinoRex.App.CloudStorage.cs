// Stand-in for the host's cloud storage library (BrinoRex.App.CloudStorage). Sign-in services are not
// rebuilt: each provider answers sign-in with a fixed local account, and lists the files of a local
// folder named by a setting as if it were the drive.
using System.Runtime.CompilerServices;

namespace BrinoRex.App.CloudStorage;

public interface ICloudStorageProviderRegistry
{
    ICloudStorageProvider? GetProvider(string providerId);
}

public interface ICloudStorageProvider
{
    Task<CloudStorageAuthorizationResult> AuthorizeAsync(CloudStorageLocation location, CancellationToken cancellationToken = default);

    IAsyncEnumerable<CloudStorageFile> EnumerateFilesAsync(
        CloudStorageLocation location,
        CloudStorageEnumerationOptions options,
        string account,
        CancellationToken cancellationToken);
}

public sealed record CloudStorageLocation(string ProviderId, string? Account, string? RootRelativePath, string? StableSourceKey = null);

public sealed record CloudStorageEnumerationOptions(int MaxDepth);

public sealed record CloudStorageAccount(string? Id, string? Email, string? DisplayName);

public sealed record CloudStorageAuthorizationResult
{
    public bool Success { get; init; }
    public bool IsCanceled { get; init; }
    public string? Message { get; init; }
    public string? AccessKey { get; init; }
    public CloudStorageAccount? Account { get; init; }
}

public sealed record CloudStorageFile(string RelativePath, string? Name, string? Id, long Size, DateTimeOffset LastModifiedAt);

/// <summary>Providers keyed by id (google_drive, onedrive), each over the local folder given for it.</summary>
public sealed class LocalFolderCloudStorageProviderRegistry(IReadOnlyDictionary<string, string?> folders) : ICloudStorageProviderRegistry
{
    public ICloudStorageProvider? GetProvider(string providerId) =>
        providerId is not null && folders.TryGetValue(providerId, out var folder) ? new LocalFolderCloudStorageProvider(providerId, folder) : null;
}

public sealed class LocalFolderCloudStorageProvider(string providerId, string? folder) : ICloudStorageProvider
{
    public Task<CloudStorageAuthorizationResult> AuthorizeAsync(CloudStorageLocation location, CancellationToken cancellationToken = default) =>
        Task.FromResult(string.IsNullOrWhiteSpace(folder)
            ? new CloudStorageAuthorizationResult { Message = $"No local folder is set for {providerId}." }
            : new CloudStorageAuthorizationResult
            {
                Success = true,
                AccessKey = "local",
                Account = new CloudStorageAccount("local", "local@localhost", "Local account"),
            });

    public async IAsyncEnumerable<CloudStorageFile> EnumerateFilesAsync(
        CloudStorageLocation location,
        CloudStorageEnumerationOptions options,
        string account,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(folder))
            throw new DirectoryNotFoundException($"No local folder is set for {providerId}.");

        var drive = Path.GetFullPath(folder);
        var root = Path.Combine(drive, (location.RootRelativePath ?? "").TrimStart('/', '\\'));
        var pending = new Stack<(string Path, int Depth)>([(root, 0)]);
        while (pending.Count > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var (directory, depth) = pending.Pop();
            foreach (var file in Directory.EnumerateFiles(directory))
            {
                var info = new FileInfo(file);
                var relative = Path.GetRelativePath(root, file).Replace('\\', '/');
                yield return new CloudStorageFile(relative, info.Name, Path.GetRelativePath(drive, file), info.Length, info.LastWriteTimeUtc);
            }

            if (depth < options.MaxDepth)
            {
                foreach (var child in Directory.EnumerateDirectories(directory))
                    pending.Push((child, depth + 1));
            }
            await Task.Yield();
        }
    }
}

/*
 * Provides a fake cloud registry that is also its own provider, whose file listing waits until the
 * scan's token is cancelled, so tests can hold a scan open.
 */
using System.Runtime.CompilerServices;
using BrinoRex.App.CloudStorage;

namespace BrinoRex.Modules.MediaLibrary.Tests;

public static class TestClouds
{
    /// <summary>A cloud drive whose listing never ends until the scan is cancelled.</summary>
    internal sealed class StalledCloud : ICloudStorageProviderRegistry, ICloudStorageProvider
    {
        /// <summary>
        /// Only the id "stalled" resolves, and it resolves to this object; any other id yields
        /// null.
        /// </summary>
        public ICloudStorageProvider? GetProvider(string providerId) => providerId == "stalled" ? this : null;

        public Task<CloudStorageAuthorizationResult> AuthorizeAsync(CloudStorageLocation location, CancellationToken cancellationToken = default) =>
            throw new NotSupportedException();

        public async IAsyncEnumerable<CloudStorageFile> EnumerateFilesAsync(
            CloudStorageLocation location, CloudStorageEnumerationOptions options, string account, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // The infinite delay ends only when the token is cancelled, by throwing. The
            // unreachable yield break is what makes this method an async iterator.
            await Task.Delay(Timeout.Infinite, cancellationToken);
            yield break;
        }
    }
}

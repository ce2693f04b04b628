using System;

namespace BrinoRex.Modules.MediaLibrary.Models;

/// <summary>
/// Configured source that can provide browseable app media.
/// </summary>
public sealed record MediaLibrarySource
{
    /// <summary>Display name used when adopting the pre-V2 configured demo row.</summary>
    public const string DemoDisplayName = "Media fixture catalog";

    /// <summary>Stable public identifier for the explicit developer fixture row.</summary>
    public const string DemoSourceId = "brinorex-media-library-fixture";

    /// <summary>Provider reserved for deterministic core-owned fixtures.</summary>
    public const string DemoProviderId = "brinorex-demo";

    /// <summary>Internal location carried by configured demo rows.</summary>
    public const string DemoLocation = "brinorex://media-library/fixture";

    /// <summary>Stable dedupe identity for the explicit demo source.</summary>
    public const string DemoStableSourceKey = "brinorex-demo:fixture";

    /// <summary>Historical display name for the first implicit sample source generation.</summary>
    public const string LegacySampleDisplayName = "Sample media catalog";

    /// <summary>Historical implicit sample source identifier.</summary>
    public const string LegacySampleSourceId = "brinorex-media-library-sample";

    /// <summary>Historical implicit sample source location.</summary>
    public const string LegacySampleLocation = "brinorex://media-library/sample";

    /// <summary>Historical stable dedupe identity for the implicit sample source.</summary>
    public const string LegacySampleStableSourceKey = "brinorex-demo:sample";

    /// <summary>Stable public identifier for the deterministic generated file fixture.</summary>
    public const string GeneratedFilesSourceId = "brinorex-media-library-generated-files";

    /// <summary>Stable dedupe identity for the deterministic generated file fixture.</summary>
    public const string GeneratedFilesStableSourceKey = "brinorex-fixture-files:v3";

    /// <summary>Opaque native identity stored in a provider source's non-nullable column.</summary>
    public const string GeneratedFilesNativeIdentifier = GeneratedFilesStableSourceKey;

    /// <summary>
    /// Creates an ordinary (non-seeded) source record with a generated identifier.
    /// </summary>
    public static MediaLibrarySource Create(
        string name,
        MediaLibrarySourceKind kind,
        string location,
        string? providerId = null,
        string? providerAccessKey = null,
        string? accessToken = null,
        string? stableSourceKey = null,
        string? providerContainer = null,
        string? providerAccount = null,
        string? providerRootRelativePath = null,
        string? nativeIdentifier = null)
    {
        // Each call mints a fresh 32-character hyphen-free GUID id, so calling twice with the same
        // arguments gives two distinct sources. Name and location are trimmed, and a null for
        // either throws. An optional argument that is null, empty or whitespace-only is stored as
        // null, so "  " and null end up identical. Enabled stays true and IsFixture stays false.
        return new MediaLibrarySource
        {
            Id = Guid.NewGuid().ToString("N"),
            Name = name.Trim(),
            Kind = kind,
            Location = location.Trim(),
            ProviderId = string.IsNullOrWhiteSpace(providerId) ? null : providerId.Trim(),
            ProviderAccessKey = string.IsNullOrWhiteSpace(providerAccessKey) ? null : providerAccessKey.Trim(),
            AccessToken = string.IsNullOrWhiteSpace(accessToken) ? null : accessToken.Trim(),
            StableSourceKey = string.IsNullOrWhiteSpace(stableSourceKey) ? null : stableSourceKey.Trim(),
            ProviderContainer = string.IsNullOrWhiteSpace(providerContainer) ? null : providerContainer.Trim(),
            ProviderAccount = string.IsNullOrWhiteSpace(providerAccount) ? null : providerAccount.Trim(),
            ProviderRootRelativePath = string.IsNullOrWhiteSpace(providerRootRelativePath)
                ? null
                : providerRootRelativePath.Trim(),
            NativeIdentifier = string.IsNullOrWhiteSpace(nativeIdentifier) ? null : nativeIdentifier.Trim(),
            CreatedAtUtc = DateTimeOffset.UtcNow
        };
    }

    /// <summary>
    /// Creates the core-owned demo source. Fixture value comes from its identity,
    /// reserved provider, and stable/native key — not from a user-editable category.
    /// </summary>
    public static MediaLibrarySource CreateDemo(string name = DemoDisplayName)
    {
        // Every field except Name is a constant, so repeated calls yield the same identity and
        // compare equal when the same name is passed. CreatedAtUtc is pinned to the Unix epoch, so
        // creation-time ordering does not vary between runs and the demo row sorts ahead of any
        // source created by Create. NativeIdentifier reuses the stable key, so the record fills
        // both keys from one value. A null name throws on Trim.
        return new MediaLibrarySource
        {
            Id = DemoSourceId,
            Name = name.Trim(),
            Kind = MediaLibrarySourceKind.Demo,
            Location = DemoLocation,
            ProviderId = DemoProviderId,
            StableSourceKey = DemoStableSourceKey,
            NativeIdentifier = DemoStableSourceKey,
            IsFixture = true,
            CreatedAtUtc = DateTimeOffset.UnixEpoch
        };
    }

    /// <summary>Stable identifier for enable, disable, and remove lifecycle actions.</summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("N");

    /// <summary>User-facing source name.</summary>
    public string Name { get; init; } = "";

    /// <summary>Kind of source represented by this record.</summary>
    public MediaLibrarySourceKind Kind { get; init; }

    /// <summary>Windows path, UNC path, test URI, fixture id, or provider-specific identifier.</summary>
    public string Location { get; init; } = "";

    /// <summary>Application provider identifier. Never represents a media file extension.</summary>
    public string? ProviderId { get; init; }

    /// <summary>Stable non-secret provider access key, such as an OAuth/drive account identity.</summary>
    public string? ProviderAccessKey { get; init; }

    /// <summary>Secret provider access material sent only to matching provider implementations.</summary>
    public string? AccessToken { get; init; }

    /// <summary>
    /// Stable source identity, such as a Windows known-folder identifier.
    /// When supplied, source presence is checked against this key rather than
    /// <see cref="Location"/> so direct media and static resources remain usable.
    /// </summary>
    public string? StableSourceKey { get; init; }

    /// <summary>Native provider container grouping, such as a Drive or known-folder id.</summary>
    public string? ProviderContainer { get; init; }

    /// <summary>Non-secret provider account identity.</summary>
    public string? ProviderAccount { get; init; }

    /// <summary>Provider-relative root path using slash separators and no secrets.</summary>
    public string? ProviderRootRelativePath { get; init; }

    /// <summary>Native provider identifier primarily supplied by direct media listings.</summary>
    public string? NativeIdentifier { get; init; }

    /// <summary>Whether the source should be read during catalog composition.</summary>
    public bool Enabled { get; init; } = true;

    /// <summary>Whether the source is deterministic fixture content for review and tests.</summary>
    public bool IsFixture { get; init; }

    /// <summary>UTC creation timestamp used for stable list ordering.</summary>
    public DateTimeOffset CreatedAtUtc { get; init; } = DateTimeOffset.UtcNow;
}

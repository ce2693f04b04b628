/*
 * Immutable record describing a file-info provider by id, display name, priority, extension list
 * and capability flags.
 */
namespace BrinoRex.Modules.MediaLibrary.Models;

public sealed record MediaLibraryFileInfoProviderDescriptor(
    string ProviderId,
    string DisplayName,
    int Priority,
    IReadOnlyList<string> Extensions,
    MediaLibraryFileCapabilities Capabilities);

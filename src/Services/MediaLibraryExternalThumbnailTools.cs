/*
 * Produces PNG thumbnails for local files by running external command-line tools, and caches each
 * image in a shared temp directory under a hash of the file's identity and the requested size.
 * TryGenerateAsync is the only non-private method. It first rejects browser, disabled, virtual,
 * URL-like or missing items. On a cache miss it tries tools in order against a private work file.
 * Each ffmpeg and QuickLook run goes through RunProcessAsync, which finds the executable on PATH
 * (plus common macOS directories) and kills it after four seconds or on cancellation. A missing
 * tool, a failed run or an empty output file all end in null.
 */
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using BrinoRex.Modules.MediaLibrary.Localization;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

internal static class MediaLibraryExternalThumbnailTools
{
    /// <summary>
    /// The limit applies to each tool run, not to the whole request. The ffmpeg video path can
    /// start up to three runs, so it may wait about twelve seconds in total.
    /// </summary>
    private static readonly TimeSpan ProcessTimeout = TimeSpan.FromSeconds(4);

    /// <summary>
    /// Returns a ready PNG result, or null when no image is available. A token that is already
    /// cancelled on entry throws instead of returning null.
    /// </summary>
    public static async ValueTask<MediaLibraryPreviewResult?> TryGenerateAsync(
        MediaLibraryItem item,
        MediaLibraryPreviewSize size,
        string providerId,
        string icon,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Browser builds cannot start processes, so no tool is attempted there.
        if (OperatingSystem.IsBrowser())
        {
            return null;
        }

        // Only the exact value "1" turns the feature off; any other value, such as "true", leaves
        // it on.
        if (string.Equals(
                Environment.GetEnvironmentVariable("BRINOREX_MEDIA_LIBRARY_DISABLE_EXTERNAL_THUMBNAILS"),
                "1",
                StringComparison.Ordinal))
        {
            return null;
        }

        if (item.IsVirtual || string.IsNullOrWhiteSpace(item.FullPath) || item.FullPath.Contains("://", StringComparison.Ordinal))
        {
            return null;
        }

        // The scope from MediaLibraryLocalFileAccessScope.Enter stays open until this method
        // returns, so it covers the existence check, the cache-key file lookup and every tool run.
        using var access = MediaLibraryLocalFileAccessScope.Enter(item);
        if (!File.Exists(item.FullPath))
        {
            return null;
        }

        // Example: Medium gives 320. That number is both part of the cache key and the size handed
        // to each tool, so Small and Medium thumbnails of one file are cached separately.
        var pixelSize = ResolvePixelSize(size);
        var cacheKey = BuildCacheKey(item, providerId, pixelSize);
        var cacheDirectory = Path.Combine(Path.GetTempPath(), "brinorex-media-library-thumbnails");
        var cachePath = Path.Combine(cacheDirectory, cacheKey + ".png");
        Directory.CreateDirectory(cacheDirectory);
        // An existing cache file is returned as-is without any tool being run; cached files are
        // never removed here. Tools write to a file of their own that is moved into place only
        // when whole, so a killed, empty or concurrent run never leaves a broken cache file.
        if (!File.Exists(cachePath))
        {
            // The work name keeps the .png extension, which ffmpeg uses to pick its output format.
            // The 32-digit GUID keeps concurrent attempts for the same key apart.
            var workPath = Path.Combine(cacheDirectory, $"{cacheKey}.{Guid.NewGuid():N}.png");
            // Tool order: the Apple helper runs only for video. ffmpeg runs next for video or
            // audio, and the else-if means a video never reaches the audio branch. QuickLook runs
            // last on macOS for any kind still without an image.
            var generated =
                item.Kind == MediaLibraryKind.Video &&
                await MediaLibraryAppleThumbnailTools.TryGenerateVideoFrameAsync(item, workPath, pixelSize, cancellationToken).ConfigureAwait(false);
            if (!generated && item.Kind == MediaLibraryKind.Video)
            {
                generated = await TryGenerateVideoFrameWithFfmpegAsync(item.FullPath, workPath, pixelSize, cancellationToken).ConfigureAwait(false);
            }
            else if (!generated && item.Kind == MediaLibraryKind.Audio)
            {
                generated = await TryGenerateAudioCoverWithFfmpegAsync(item.FullPath, workPath, pixelSize, cancellationToken).ConfigureAwait(false);
            }

            if (!generated && (OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst()))
            {
                generated = await TryGenerateWithQuickLookAsync(item.FullPath, workPath, pixelSize, cancellationToken).ConfigureAwait(false);
            }

            // A tool can exit successfully without writing output, so the file is checked again
            // before it is reported as ready.
            if (!generated || !File.Exists(workPath) || new FileInfo(workPath).Length == 0)
            {
                try { File.Delete(workPath); } catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { }
                return null;
            }

            // If a concurrent run already moved its image into place under the same key, this
            // overwrite replaces it with one built from the same file state.
            File.Move(workPath, cachePath, overwrite: true);
        }

        var result = new MediaLibraryPreviewResult
        {
            ItemId = item.Id,
            ProviderId = providerId,
            Size = size,
            State = MediaLibraryThumbnailState.Ready,
            Icon = icon,
            MimeType = "image/png",
            Uri = new Uri(cachePath).AbsoluteUri,
            WebUri = MediaLibraryPreviewAssetStore.RegisterFile(cachePath, "image/png"),
            CacheKey = cacheKey,
            IsFallback = false,
            Origin = MediaLibraryPreviewOrigin.DerivedFromFile,
        };

        return result;
    }

    [UnsupportedOSPlatform("browser")]
    private static async Task<bool> TryGenerateWithQuickLookAsync(
        string inputPath,
        string outputPath,
        int pixelSize,
        CancellationToken cancellationToken)
    {
        var quickLook = FindExecutable("qlmanage");
        if (quickLook is null)
        {
            return false;
        }

        // qlmanage is given only an output directory and names the file itself. Each call
        // therefore gets a fresh, empty directory, so the newest PNG found in it is this run's
        // image.
        var tempDirectory = Path.Combine(Path.GetTempPath(), "brinorex-media-library-quicklook", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(tempDirectory);
        try
        {
            if (!await RunProcessAsync(
                    quickLook,
                    [
                        "-t",
                        "-s",
                        pixelSize.ToString(CultureInfo.InvariantCulture),
                        "-o",
                        tempDirectory,
                        inputPath
                    ],
                    cancellationToken).ConfigureAwait(false))
            {
                return false;
            }

            var generated = Directory
                .EnumerateFiles(tempDirectory, "*.png", SearchOption.TopDirectoryOnly)
                .OrderByDescending(static path => File.GetLastWriteTimeUtc(path))
                .FirstOrDefault();

            if (generated is null)
            {
                return false;
            }

            // The image is copied to the caller's work path before the finally block removes the
            // temp directory along with the original.
            File.Copy(generated, outputPath, overwrite: true);
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return false;
        }
        finally
        {
            try
            {
                if (Directory.Exists(tempDirectory))
                {
                    Directory.Delete(tempDirectory, recursive: true);
                }
            }
            catch
            {
                // Temp cleanup is best-effort.
            }
        }
    }

    [UnsupportedOSPlatform("browser")]
    private static async Task<bool> TryGenerateAudioCoverWithFfmpegAsync(
        string inputPath,
        string outputPath,
        int pixelSize,
        CancellationToken cancellationToken)
    {
        var ffmpeg = FindExecutable("ffmpeg");
        if (ffmpeg is null)
        {
            return false;
        }

        // The backslash escapes the comma, so ffmpeg reads min(N,iw) as one expression. Capping at
        // iw never enlarges a small source, and -2 keeps the aspect ratio with an even height; for
        // example, a 1920x1080 image at 320 becomes 320x180.
        var scale = $"scale=min({pixelSize}\\,iw):-2";

        // -map 0:v:0 selects the first video stream, which in an audio file is embedded cover art.
        // A file without one makes ffmpeg exit non-zero, and this returns false.
        return await RunProcessAsync(
            ffmpeg,
            [
                "-hide_banner",
                "-loglevel",
                "error",
                "-y",
                "-i",
                inputPath,
                "-map",
                "0:v:0",
                "-frames:v",
                "1",
                "-vf",
                scale,
                outputPath
            ],
            cancellationToken).ConfigureAwait(false);
    }

    [UnsupportedOSPlatform("browser")]
    private static async Task<bool> TryGenerateVideoFrameWithFfmpegAsync(
        string inputPath,
        string outputPath,
        int pixelSize,
        CancellationToken cancellationToken)
    {
        var ffmpeg = FindExecutable("ffmpeg");
        if (ffmpeg is null)
        {
            return false;
        }

        var scale = $"scale=min({pixelSize}\\,iw):-2";

        // Try seeking 1s in first, then fall back to earlier frames if that produces no image
        var seekTimes = new[] { "00:00:01", "00:00:00.25", "00:00:00" };
        foreach (var seekTime in seekTimes)
        {
            // This clears output left by an earlier failed attempt, so the size check below sees
            // only what this attempt wrote. If the file cannot be removed, the whole video path
            // gives up.
            if (File.Exists(outputPath))
            {
                try { File.Delete(outputPath); } catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { return false; }
            }

            // Putting -ss before -i makes ffmpeg seek in the input before decoding, and -frames:v
            // 1 writes a single image.
            var args = new List<string>
            {
                "-hide_banner",
                "-loglevel", "error",
                "-y",
                "-ss", seekTime,
                "-i", inputPath,
                "-frames:v", "1",
                "-vf", scale,
                outputPath
            };

            // Success needs a zero exit code and a non-empty file; otherwise the next, earlier
            // seek time is tried. Example: for a half-second clip the 1s seek may yield nothing,
            // so 0.25s is tried next.
            if (await RunProcessAsync(ffmpeg, args, cancellationToken).ConfigureAwait(false) &&
                File.Exists(outputPath) &&
                new FileInfo(outputPath).Length > 0)
            {
                return true;
            }
        }

        return false;
    }

    [UnsupportedOSPlatform("browser")]
    private static async Task<bool> RunProcessAsync(
        string fileName,
        IReadOnlyList<string> arguments,
        CancellationToken cancellationToken)
    {
        using var process = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = fileName,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
            },
        };
        // ArgumentList passes each argument separately, so paths containing spaces or quotes need
        // no manual escaping.
        foreach (var argument in arguments)
        {
            process.StartInfo.ArgumentList.Add(argument);
        }

        try
        {
            // Failures to launch, such as a missing or non-executable file, surface as exceptions
            // handled below rather than as a false return.
            if (!process.Start())
            {
                return false;
            }

            // Cancellation kills the tool and any children it spawned. The registration is
            // disposed when the method returns, so a later cancellation does not touch a finished
            // process.
            await using var registration = cancellationToken.Register(static state =>
            {
                try
                {
                    ((Process)state!).Kill(entireProcessTree: true);
                }
                catch
                {
                    // The process may have already exited.
                }
            }, process);
            // On timeout the tool is killed and treated as a failure, so a hung tool costs at most
            // four seconds per run.
            if (!await WaitForExitAsync(process, ProcessTimeout, cancellationToken).ConfigureAwait(false))
            {
                try
                {
                    process.Kill(entireProcessTree: true);
                }
                catch
                {
                    // The process may have exited between the timeout and cleanup.
                }
                return false;
            }

            // Only a zero exit code counts as success; TryGenerateAsync still checks the output
            // file afterwards.
            return process.ExitCode == 0;
        }
        catch (Exception exception) when (
            exception is InvalidOperationException or IOException or
            UnauthorizedAccessException or System.ComponentModel.Win32Exception or
            PlatformNotSupportedException)
        {
            // Launch and process-state errors, including the Win32Exception for a file that cannot
            // be executed, become false so the caller can fall through to the next tool.
            return false;
        }
    }

    [UnsupportedOSPlatform("browser")]
    private static async Task<bool> WaitForExitAsync(Process process, TimeSpan timeout, CancellationToken cancellationToken)
    {
        // The result is true only when the process exits before the delay ends. Task.WhenAny
        // returns the first finished task without throwing, even if that task ended cancelled.
        var waitTask = process.WaitForExitAsync(cancellationToken);
        var delayTask = Task.Delay(timeout, cancellationToken);
        return await Task.WhenAny(waitTask, delayTask).ConfigureAwait(false) == waitTask;
    }

    /// <summary>
    /// Returns the first search directory that holds a file with exactly this name, or null. The
    /// name is used as given, with no extension added.
    /// </summary>
    private static string? FindExecutable(string name)
    {
        foreach (var directory in EnumerateExecutableSearchPaths())
        {
            var candidate = Path.Combine(directory, name);
            if (File.Exists(candidate))
            {
                return candidate;
            }
        }

        return null;
    }

    /// <summary>
    /// Lazily yields PATH entries in order, then three fixed directories on macOS. A directory may
    /// appear twice, which is harmless because FindExecutable stops at the first match.
    /// </summary>
    private static IEnumerable<string> EnumerateExecutableSearchPaths()
    {
        var path = Environment.GetEnvironmentVariable("PATH");
        if (!string.IsNullOrWhiteSpace(path))
        {
            foreach (var directory in path.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                yield return directory;
            }
        }

        if (OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst())
        {
            yield return "/opt/homebrew/bin";
            yield return "/usr/local/bin";
            yield return "/usr/bin";
        }
    }

    /// <summary>
    /// Any unlisted enum value falls back to 320, the same as Medium, so it also shares Medium's
    /// cache entries.
    /// </summary>
    private static int ResolvePixelSize(MediaLibraryPreviewSize size)
        => size switch
        {
            MediaLibraryPreviewSize.Small => 160,
            MediaLibraryPreviewSize.Medium => 320,
            MediaLibraryPreviewSize.Large => 960,
            MediaLibraryPreviewSize.Original => 1_280,
            _ => 320,
        };

    /// <summary>
    /// The key changes whenever the provider, item id, path, file length, last-write time or pixel
    /// size changes. An edited file therefore gets a new entry, while the old PNG stays on disk.
    /// For a missing file, length and time both become "0".
    /// </summary>
    private static string BuildCacheKey(MediaLibraryItem item, string providerId, int pixelSize)
    {
        var fileInfo = new FileInfo(item.FullPath);
        var signature = string.Join("|",
            "v4",
            providerId,
            item.Id,
            item.FullPath,
            fileInfo.Exists
                ? fileInfo.Length.ToString(CultureInfo.InvariantCulture)
                : "0",
            fileInfo.Exists
                ? fileInfo.LastWriteTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture)
                : "0",
            pixelSize.ToString(CultureInfo.InvariantCulture));
        // SHA-256 gives 32 bytes, which become 64 lowercase hex characters and serve as a file
        // name whatever characters the path contains.
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(signature));
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }
}

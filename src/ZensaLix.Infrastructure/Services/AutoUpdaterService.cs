/*
 * Fetches a JSON release manifest over HTTP, compares its version with the running version,
 * streams the installer into a local folder with an optional SHA-256 check, then starts it and
 * ends the process. The intended order is CheckForUpdatesAsync, then DownloadUpdateAsync with the
 * returned URL and hash, then LaunchInstallerAndTriggerExit with the returned path. The class
 * itself does not enforce that order. Failures come back as Result values with "Updater." error
 * codes. The HttpClient, download folder, process launcher and exit action are fixed at
 * construction, and the last two can be swapped so that launching and exiting run without side
 * effects.
 */
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using ZensaLix.Application.Contracts;
using ZensaLix.Application.Serialization;
using ZensaLix.Domain.Common;

namespace ZensaLix.Infrastructure.Services;

/// <summary>
/// Production auto-updater implementation.
/// Downloads release metadata (version.json), verifies download assets,
/// and executes installations via system processes.
/// </summary>
public sealed class AutoUpdaterService : IAutoUpdaterService
{
    /// <summary>
    /// Fallback manifest address, used only when no URL is passed and ZENSALIX_UPDATE_URL is unset.
    /// </summary>
    private const string DefaultMetadataUrl = "https://updates.example/version.json";

    private readonly HttpClient _httpClient;
    private readonly string _currentVersion;
    private readonly string _downloadDirectory;
    /// <summary>
    /// Takes the installer path and argument string and returns whether a process was started.
    /// </summary>
    private readonly Func<string, string, bool> _processLauncher;
    private readonly Action _exitAction;

    public AutoUpdaterService(
        HttpClient httpClient,
        string? currentVersion = null,
        string? downloadDirectory = null,
        Func<string, string, bool>? processLauncher = null,
        Action? exitAction = null)
    {
        _httpClient = httpClient;
        _currentVersion = currentVersion ?? Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0";
        // Defaults to a subfolder of the user's temp path, which each download creates if it is
        // missing.
        _downloadDirectory = downloadDirectory ?? Path.Combine(Path.GetTempPath(), "ZensaLix_Updates");

        _processLauncher = processLauncher ?? DefaultProcessLauncher;
        // The default exit ends the whole process with code 0 right after the installer starts.
        _exitAction = exitAction ?? (() =>
        {
            Environment.Exit(0);
        });
    }

    public async Task<Result<UpdateCheckResult>> CheckForUpdatesAsync(
        string? metadataUrl = null,
        CancellationToken cancellationToken = default)
    {
        // A blank argument defers to the environment variable, then to the constant. An explicit
        // URL wins over both.
        var effectiveUrl = string.IsNullOrWhiteSpace(metadataUrl)
            ? Environment.GetEnvironmentVariable("ZENSALIX_UPDATE_URL") ?? DefaultMetadataUrl
            : metadataUrl;

        try
        {
            // Uses the default completion option, so the whole manifest body is buffered before
            // the status is checked.
            using var response = await _httpClient.GetAsync(effectiveUrl, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                return Result<UpdateCheckResult>.Failure(Error.Failure(
                    "Updater.NetworkError",
                    $"Failed to fetch version metadata. Status: {response.StatusCode}"));
            }

            var jsonContent = await response.Content.ReadAsStringAsync(cancellationToken);
            if (string.IsNullOrWhiteSpace(jsonContent))
            {
                return Result<UpdateCheckResult>.Failure(Error.Failure(
                    "Updater.InvalidMetadata",
                    "Received empty metadata response."));
            }

            RemoteVersionInfo? remoteInfo;
            try
            {
                // Uses the source-generated serializer context, so type metadata for
                // RemoteVersionInfo comes from ZensaLixJsonSerializerContext.
                remoteInfo = JsonSerializer.Deserialize(
                    jsonContent,
                    ZensaLixJsonSerializerContext.Default.RemoteVersionInfo);
            }
            catch (JsonException ex)
            {
                return Result<UpdateCheckResult>.Failure(Error.Failure(
                    "Updater.InvalidMetadata",
                    "Malformed version metadata JSON: " + ex.Message));
            }

            // Only version and download URL are required. Sha256, size, release notes and title
            // pass through as they are and may be null.
            if (remoteInfo is null || string.IsNullOrWhiteSpace(remoteInfo.Version) || string.IsNullOrWhiteSpace(remoteInfo.DownloadUrl))
            {
                return Result<UpdateCheckResult>.Failure(Error.Failure(
                    "Updater.InvalidMetadata",
                    "Metadata is missing required fields (version or downloadUrl)."));
            }

            // A result is returned even when the remote version is not newer, so callers must
            // check IsUpdateAvailable.
            var isNewer = IsNewerVersion(remoteInfo.Version, _currentVersion);

            var result = new UpdateCheckResult(
                IsUpdateAvailable: isNewer,
                CurrentVersion: _currentVersion,
                LatestVersion: remoteInfo.Version,
                DownloadUrl: remoteInfo.DownloadUrl,
                Sha256: remoteInfo.Sha256,
                SizeBytes: remoteInfo.SizeBytes,
                ReleaseNotesUrl: remoteInfo.ReleaseNotesUrl,
                Title: remoteInfo.Title);

            return Result<UpdateCheckResult>.Success(result);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Reported as a cancellation only when the caller's own token fired.
            return Result<UpdateCheckResult>.Failure(Error.Failure(
                "Updater.Cancelled",
                "Update check operation was cancelled."));
        }
        catch (TaskCanceledException)
        {
            // A TaskCanceledException without the caller's token is the HttpClient timeout
            // elapsing, so it is reported as a timeout.
            return Result<UpdateCheckResult>.Failure(Error.Failure(
                "Updater.NetworkTimeout",
                "Update check timed out."));
        }
        catch (HttpRequestException ex)
        {
            return Result<UpdateCheckResult>.Failure(Error.Failure(
                "Updater.NetworkError",
                "Network error during update check: " + ex.Message));
        }
        catch (Exception ex)
        {
            return Result<UpdateCheckResult>.Failure(Error.Failure(
                "Updater.UnexpectedError",
                "Unexpected error during update check: " + ex.Message));
        }
    }

    public async Task<Result<string>> DownloadUpdateAsync(
        string downloadUrl,
        string expectedSha256,
        IProgress<double>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(downloadUrl))
        {
            // Returns the generic validation error, without a message specific to the updater.
            return Result<string>.Failure(Error.Validation);
        }

        try
        {
            Directory.CreateDirectory(_downloadDirectory);

            // Takes the name from the URL path and ignores any query. For example,
            // ".../setup-2.5.0.exe?x=1" gives "setup-2.5.0.exe", while a path ending in ".msi" or
            // "/" gives the fixed name below. A relative or malformed URL makes the Uri
            // constructor throw, which ends up as UnexpectedError.
            var fileName = Path.GetFileName(new Uri(downloadUrl).LocalPath);
            if (string.IsNullOrWhiteSpace(fileName) || !fileName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                fileName = "ZensaLix_Setup.exe";
            }
            // The same file name in the same folder means a new download overwrites the earlier
            // one, because of FileMode.Create.
            var destinationPath = Path.Combine(_downloadDirectory, fileName);

            // ResponseHeadersRead lets the body stream to disk instead of being buffered in
            // memory. The using keeps the response open until copying ends.
            using var response = await _httpClient.GetAsync(
                downloadUrl,
                HttpCompletionOption.ResponseHeadersRead,
                cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                return Result<string>.Failure(Error.Failure(
                    "Updater.DownloadFailed",
                    $"Download failed with status code {response.StatusCode}."));
            }

            // Set to -1 when the server sends no Content-Length, and progress is then never
            // reported.
            var totalBytes = response.Content.Headers.ContentLength ?? -1L;
            await using var contentStream = await response.Content.ReadAsStreamAsync(cancellationToken);
            // The write stream is closed in its own block before hashing, so every byte is flushed
            // and the file can be reopened for reading.
            await using (var fileStream = new FileStream(
                destinationPath,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None,
                bufferSize: 81920, useAsync: true))
            {
                var buffer = new byte[81920];
                var totalRead = 0L;
                int read;
                while ((read = await contentStream.ReadAsync(buffer.AsMemory(0, buffer.Length), cancellationToken)) > 0)
                {
                    await fileStream.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                    totalRead += read;

                    if (totalBytes > 0 && progress is not null)
                    {
                        // Reports a fraction, not a percent: 40960 of 81920 bytes reports 0.5.
                        progress.Report((double)totalRead / totalBytes);
                    }
                }
            }

            // A blank expected hash skips verification, and the downloaded path is returned
            // unchecked.
            if (!string.IsNullOrWhiteSpace(expectedSha256))
            {
                byte[] hashBytes;
                await using (var fileVerificationStream = File.OpenRead(destinationPath))
                {
                    hashBytes = await SHA256.HashDataAsync(fileVerificationStream, cancellationToken);
                }
                // Convert.ToHexString yields uppercase hex. The comparison ignores case, so a
                // lowercase manifest hash still matches.
                var computedHash = Convert.ToHexString(hashBytes);

                if (!string.Equals(computedHash, expectedSha256, StringComparison.OrdinalIgnoreCase))
                {
                    // Removes the mismatched file so its path is never returned. Any deletion
                    // error is ignored.
                    try { File.Delete(destinationPath); } catch { /* Best effort cleanup */ }

                    return Result<string>.Failure(Error.Failure(
                        "Updater.IntegrityValidationFailed",
                        $"Downloaded file hash ({computedHash}) does not match expected ({expectedSha256})."));
                }
            }

            // Returns the full local path, which is what LaunchInstallerAndTriggerExit takes.
            return Result<string>.Success(destinationPath);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            return Result<string>.Failure(Error.Failure(
                "Updater.Cancelled",
                "Download was cancelled."));
        }
        catch (TaskCanceledException)
        {
            return Result<string>.Failure(Error.Failure(
                "Updater.DownloadTimeout",
                "Download timed out."));
        }
        catch (HttpRequestException ex)
        {
            return Result<string>.Failure(Error.Failure(
                "Updater.DownloadFailed",
                "Network failure during download: " + ex.Message));
        }
        catch (Exception ex)
        {
            return Result<string>.Failure(Error.Failure(
                "Updater.UnexpectedError",
                "Unexpected error during download: " + ex.Message));
        }
    }

    public Result<bool> LaunchInstallerAndTriggerExit(string installerPath)
    {
        // A missing file returns NotFound before the launcher is ever called.
        if (string.IsNullOrWhiteSpace(installerPath) || !File.Exists(installerPath))
        {
            return Result<bool>.Failure(Error.NotFound(
                "Updater.InstallerNotFound",
                $"Installer file not found at '{installerPath}'."));
        }

        try
        {
            // A fixed argument string passed on every installer launch.
            const string arguments = "/VERYSILENT /SUPPRESSMSGBOXES /FORCECLOSEAPPLICATIONS";
            var started = _processLauncher(installerPath, arguments);

            if (!started)
            {
                return Result<bool>.Failure(Error.Failure(
                    "Updater.LaunchFailed",
                    "Failed to start installer process."));
            }

            // Exit runs only after a successful start. With the default exit action the process
            // ends here, so the Success return is reached only with a substituted action.
            _exitAction();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            return Result<bool>.Failure(Error.Failure(
                "Updater.LaunchError",
                "Failed to launch installer: " + ex.Message));
        }
    }

    private static bool IsNewerVersion(string remoteVersionStr, string localVersionStr)
    {
        // A leading v or V is stripped before parsing. For example, "v2.10.0" against "2.9.1"
        // compares 2.10.0 > 2.9.1, which is true.
        var remoteClean = remoteVersionStr.Trim().TrimStart('v', 'V');
        var localClean = localVersionStr.Trim().TrimStart('v', 'V');

        if (Version.TryParse(remoteClean, out var remoteVersion) &&
            Version.TryParse(localClean, out var localVersion))
        {
            return remoteVersion > localVersion;
        }

        // If either side fails to parse, falls back to ordinal text order. For example,
        // "2.10-beta" against "2.9" compares '1' with '9', so it is not newer.
        return string.Compare(remoteClean, localClean, StringComparison.OrdinalIgnoreCase) > 0;
    }

    private static bool DefaultProcessLauncher(string path, string arguments)
    {
        var startInfo = new ProcessStartInfo
        {
            FileName = path,
            Arguments = arguments,
            UseShellExecute = true
        };
        // Process.Start can return null when no new process is started, and that counts as a
        // failed launch. Exceptions propagate to the caller's catch block.
        return Process.Start(startInfo) is not null;
    }
}

using ZensaLix.Domain.Common;

namespace ZensaLix.Application.Contracts;

/// <summary>
/// Service responsible for checking for application updates, downloading them, and validating integrity.
/// </summary>
public interface IAutoUpdaterService
{
    /// <summary>
    /// Asynchronously checks for a new version by querying the update metadata JSON endpoint.
    /// </summary>
    /// <param name="metadataUrl">Optional custom metadata URL. If null, resolves from configuration or defaults.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>A Result containing update check details, or an error message.</returns>
    Task<Result<UpdateCheckResult>> CheckForUpdatesAsync(string? metadataUrl = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Asynchronously downloads an update installer file and validates its SHA-256 checksum.
    /// </summary>
    /// <param name="downloadUrl">Direct URL of the installer file.</param>
    /// <param name="expectedSha256">Expected hex-encoded SHA-256 string.</param>
    /// <param name="progress">Optional progress reporting interface (0.0 to 1.0).</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>A Result containing the local file path of the verified download, or an error message.</returns>
    Task<Result<string>> DownloadUpdateAsync(string downloadUrl, string expectedSha256, IProgress<double>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Launches the specified installer silently and requests the application to close.
    /// </summary>
    /// <param name="installerPath">Absolute local path to the downloaded installer executable.</param>
    /// <returns>A Result indicating success or failure to launch the process.</returns>
    Result<bool> LaunchInstallerAndTriggerExit(string installerPath);
}

namespace ZensaLix.Application.Contracts;

/// <summary>
/// Result of comparing the installed version against the remote manifest.
/// </summary>
/// <param name="IsUpdateAvailable">True when an update is available.</param>
/// <param name="CurrentVersion">Installed version as a string (e.g. <c>"1.0.0"</c>).</param>
/// <param name="LatestVersion">Remote version as a string (e.g. <c>"1.0.1"</c>).</param>
/// <param name="DownloadUrl">URL to the installer.</param>
/// <param name="Sha256">Hex-encoded SHA-256 of the installer.</param>
/// <param name="SizeBytes">Optional installer size in bytes.</param>
/// <param name="ReleaseNotesUrl">Optional release notes URL from the manifest.</param>
/// <param name="Title">Optional human-readable release title from the manifest.</param>
public sealed record UpdateCheckResult(
    bool IsUpdateAvailable,
    string CurrentVersion,
    string LatestVersion,
    string DownloadUrl,
    string Sha256,
    long? SizeBytes,
    string? ReleaseNotesUrl,
    string? Title);

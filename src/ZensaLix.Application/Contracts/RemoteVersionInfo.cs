namespace ZensaLix.Application.Contracts;

/// <summary>
/// Wire format of the remote <c>version.json</c> manifest.
/// </summary>
/// <param name="Version">Target version as a string (e.g. <c>"1.0.1"</c>).</param>
/// <param name="DownloadUrl">URL to the installer.</param>
/// <param name="Sha256">Hex-encoded SHA-256 of the installer.</param>
/// <param name="SizeBytes">Optional size of the installer in bytes.</param>
/// <param name="ReleaseNotesUrl">Optional URL to the release notes page.</param>
/// <param name="Title">Optional human-readable title of this release.</param>
public sealed record RemoteVersionInfo(
    string Version,
    string DownloadUrl,
    string Sha256,
    long? SizeBytes = null,
    string? ReleaseNotesUrl = null,
    string? Title = null);

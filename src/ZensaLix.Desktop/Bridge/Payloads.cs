/*
 * Declares plain records for bridge request payloads and reply data, covering server checks,
 * favorites, config import, path checks, tag edits, update status and app info; none holds logic.
 */
namespace ZensaLix.Desktop.Bridge;

/// <summary>
/// Both fields default to null, so the record accepts a target, a server id, either one or neither.
/// </summary>
public sealed record CheckServerPayload(string? Target = null, string? ServerId = null);
public sealed record AdHocCheckPayload(string Host, int Port);
public sealed record ToggleFavoritePayload(string ServerId);
public sealed record ImportConfigPayload(string Content);
public sealed record ValidateBinaryPathPayload(string Path);

public sealed record OpenFolderPayload(string Path);

public sealed record UpsertTagPayload(string Name, string? Color = null);
public sealed record RenameTagPayload(string OldName, string NewName);
public sealed record UpdateTagColorPayload(string Name, string Color);
public sealed record DeleteTagPayload(string Name);

public sealed record UpdateStatusDto(
    bool IsUpdateAvailable,
    string CurrentVersion,
    string? LatestVersion,
    string? DownloadUrl,
    string? Sha256,
    long? SizeBytes,
    string? ReleaseNotesUrl,
    string? Title);

/// <summary>
/// Sha256 may be null here, as it may be in UpdateStatusDto.
/// </summary>
public sealed record ApplyUpdatePayload(string DownloadUrl, string? Sha256);

public sealed record AppInfoDto(
    string AppVersion,
    string DotNetVersion,
    string OsVersion,
    string Architecture,
    string? DatabasePath);

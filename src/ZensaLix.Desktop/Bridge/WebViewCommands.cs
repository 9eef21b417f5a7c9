/*
 * Immutable records, one per command, each holding the data that command carries; trailing
 * optional parameters fall back to null, false or 45 when omitted.
 */
using System.Collections.Generic;
using ZensaLix.Application.DTOs;

namespace ZensaLix.Desktop.Bridge;

public sealed record SaveBinaryPathPayload(string Path);
public sealed record SetTimeoutPayload(string ServerId, int? Seconds);
public sealed record SaveSettingsPayload(
    int DefaultTimeoutSeconds,
    bool EnableTimeout,
    string? LmutilPath = null,
    int ExpirationAlertDays = 45);
/// <summary>
/// Omitted Aliases and Tags stay null rather than empty lists, so consumers must handle null.
/// </summary>
public sealed record AddServerPayload(
    string DisplayName,
    string Host,
    int Port,
    string? Scope = null,
    int? CustomTimeoutSeconds = null,
    bool IsFavorite = false,
    IReadOnlyList<string>? Aliases = null,
    IReadOnlyList<ServerTagDto>? Tags = null);
public sealed record DeleteServerPayload(string ServerId);
/// <summary>
/// Carries the same server fields as AddServerPayload plus ServerId, but has no IsFavorite.
/// </summary>
public sealed record UpdateServerPayload(
    string ServerId,
    string DisplayName,
    string Host,
    int Port,
    string? Scope = null,
    int? CustomTimeoutSeconds = null,
    IReadOnlyList<string>? Aliases = null,
    IReadOnlyList<ServerTagDto>? Tags = null);
public sealed record ExportTerminalLogPayload(string ServerName, string RawOutput);

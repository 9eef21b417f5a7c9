using ZensaLix.Application.DTOs;
using ZensaLix.Domain.Enums;

namespace ZensaLix.Desktop.Bridge;

/// <summary>Shaped view of a LicenseServer with the last-known health status
/// joined in, for the desktop UI's list/detail panels.</summary>
public sealed record DesktopServerItemDto(
    Guid Id,
    string Target,
    string Host,
    int Port,
    string DisplayName,
    string Scope,
    ServerHealthStatus Status,
    bool IsFavorite,
    DateTimeOffset? LastCheckedAt,
    int? CustomTimeoutSeconds,
    bool IsPausedByQuota = false,
    IReadOnlyList<ServerTagDto>? Tags = null,
    IReadOnlyList<string>? Aliases = null);

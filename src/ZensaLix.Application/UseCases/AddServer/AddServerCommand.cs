/*
 * Request for registering a server, checked and turned into a LicenseServer by AddServerUseCase.
 */
using ZensaLix.Application.DTOs;

namespace ZensaLix.Application.UseCases.AddServer;

public sealed record AddServerCommand(
    string DisplayName,
    string Host,
    int Port,
    string? Scope = null,
    int? CustomTimeoutSeconds = null,
    bool IsFavorite = false,
    IReadOnlyList<string>? Aliases = null,
    IReadOnlyList<ServerTagDto>? Tags = null
);

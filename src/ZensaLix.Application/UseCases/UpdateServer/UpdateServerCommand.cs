/*
 * Carries the edited fields of an existing server; when Aliases or Tags is null, the server's
 * current lists are kept rather than cleared.
 */
using ZensaLix.Application.DTOs;
using System.Collections.Generic;

namespace ZensaLix.Application.UseCases.UpdateServer;

public sealed record UpdateServerCommand(
    Guid ServerId,
    string DisplayName,
    string Host,
    int Port,
    string? Scope = null,
    int? CustomTimeoutSeconds = null,
    IReadOnlyList<string>? Aliases = null,
    IReadOnlyList<ServerTagDto>? Tags = null);

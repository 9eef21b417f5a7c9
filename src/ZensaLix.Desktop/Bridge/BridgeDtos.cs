/*
 * Immutable records carry audit-log paging requests and results across the desktop bridge: a page
 * number, size and optional action filter in, a page of entries plus total count out.
 */
using System;
using System.Collections.Generic;

namespace ZensaLix.Desktop.Bridge
{
    // =========================================================
    // Audit Log DTOs
    // =========================================================

    public sealed record GetAuditLogsPayload(
        int PageNumber,
        int PageSize,
        int? ActionFilter = null
    );

    /// <summary>
    /// Action stays a raw int, and Target and DetailsJson may be null.
    /// </summary>
    public sealed record AuditLogItemDto(
        Guid Id,
        DateTimeOffset Timestamp,
        int Action,
        string Description,
        string Operator,
        bool Succeeded,
        string? Target,
        string? DetailsJson
    );

    /// <summary>
    /// TotalCount is kept apart from Items.Count, so it can exceed one page's items.
    /// </summary>
    public sealed record PagedAuditLogsDto(
        IReadOnlyList<AuditLogItemDto> Items,
        int TotalCount,
        int PageNumber,
        int PageSize
    );
}

using ZensaLix.Domain.Common;
using ZensaLix.Domain.Enums;

namespace ZensaLix.Application.Services;

/// <summary>
/// Service contract for logging and retrieving operator activity audit events.
/// </summary>
public interface IActivityAuditService
{
    /// <summary>
    /// Logs an operator action to the persistent activity audit log database.
    /// </summary>
    Task LogActionAsync(
        ActivityActionKind action,
        string description,
        string? target = null,
        bool succeeded = true,
        string? detailsJson = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Exports all recorded audit logs to a CSV file.
    /// </summary>
    Task<Result<int>> ExportToCsvFileAsync(
        string destinationFilePath,
        CancellationToken cancellationToken = default);
}

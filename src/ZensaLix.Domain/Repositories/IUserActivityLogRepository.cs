using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Enums;

namespace ZensaLix.Domain.Repositories;

/// <summary>
/// Shared persistence contract for <see cref="UserActivityLog"/> entities.
/// </summary>
public interface IUserActivityLogRepository
{
    /// <summary>Appends a new entry to the activity log.</summary>
    Task<Result<bool>> AddAsync(UserActivityLog logEntry, CancellationToken cancellationToken = default);

    /// <summary>Returns paged entries ordered newest-first, optionally filtered by action kind.</summary>
    Task<IReadOnlyList<UserActivityLog>> GetPagedAsync(int pageNumber, int pageSize, ActivityActionKind? actionFilter = null, CancellationToken cancellationToken = default);

    /// <summary>Returns the total count of entries, optionally filtered by action kind.</summary>
    Task<int> GetTotalCountAsync(ActivityActionKind? actionFilter = null, CancellationToken cancellationToken = default);

    /// <summary>Deletes all log entries older than the given cutoff date (for retention enforcement).</summary>
    Task<Result<int>> PruneOlderThanAsync(DateTimeOffset cutoffDate, CancellationToken cancellationToken = default);
}

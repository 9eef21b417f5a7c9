using System;
using System.Threading.Tasks;

namespace ZensaLix.Domain.Repositories;

/// <summary>
/// Repository contract for ad-hoc live lookup usage tracking (daily successful manual UI checks counter).
/// </summary>
public interface IAdHocUsageRepository
{
    /// <summary>
    /// Gets the current count of successful manual ad-hoc checks for the given calendar day.
    /// </summary>
    /// <param name="day">The calendar date to query.</param>
    /// <param name="cancellationToken">Cancellation signal.</param>
    Task<int> GetSuccessCountAsync(DateOnly day, CancellationToken cancellationToken = default);

    /// <summary>
    /// Atomically increments the successful manual check counter for the given day by one.
    /// </summary>
    /// <param name="day">The calendar date.</param>
    /// <param name="cancellationToken">Cancellation signal.</param>
    Task<int> IncrementSuccessCountAsync(DateOnly day, CancellationToken cancellationToken = default);
}

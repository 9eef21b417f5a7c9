namespace ZensaLix.Application.Services;

/// <summary>
/// Service contract for managing ad-hoc license checks quota usage.
/// </summary>
public interface IAdHocQuotaService
{
    /// <summary>
    /// Gets the current ad-hoc usage status for the current day.
    /// </summary>
    Task<AdHocUsageDto> GetUsageAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Increments the successful ad-hoc check count for today, resetting if it is a new day.
    /// </summary>
    Task RecordSuccessAsync(CancellationToken cancellationToken = default);
}

/*
 * Works out the daily limit on ad-hoc checks from the current license status and counts successful
 * checks per UTC day. GetUsageAsync reads today's count against that limit. RecordSuccessAsync
 * increments the same day's counter, so both key on one UTC date.
 */
using ZensaLix.Application.Contracts;
using ZensaLix.Domain.Repositories;
using ZensaLix.Domain.Services;

namespace ZensaLix.Application.Services;

public sealed class AdHocQuotaService(
    ILicenseStateProvider licenseStateProvider,
    IAdHocUsageRepository usageRepository,
    TimeProvider? timeProvider = null) : IAdHocQuotaService
{
    public async Task<AdHocUsageDto> GetUsageAsync(CancellationToken cancellationToken = default)
    {
        var status = await licenseStateProvider.GetCurrentStatusAsync(cancellationToken);
        var dailyLimit = AdHocQuotaPolicy.CalculateDailyLimit(
            (Domain.Enums.LicenseTier)status.Tier,
            status.IsCommercial && status.IsValid,
            status.MaxServersAllowed);

        var usedToday = await usageRepository.GetSuccessCountAsync(CurrentDay(), cancellationToken);
        // A null limit means unlimited. In that case the limit is reported as 0 and checks stay
        // allowed. Otherwise checks are allowed only while usage is below the limit: a limit of 5
        // with 5 used gives false.
        var isUnlimited = dailyLimit is null;

        return new(
            CurrentDay().ToString("yyyy-MM-dd"),
            usedToday,
            dailyLimit ?? 0,
            isUnlimited,
            isUnlimited || dailyLimit > usedToday,
            status.TierName);
    }

    public async Task RecordSuccessAsync(CancellationToken cancellationToken = default)
    {
        await usageRepository.IncrementSuccessCountAsync(CurrentDay(), cancellationToken);
    }

    private DateOnly CurrentDay()
    {
        // The system clock is used when no time provider was given.
        return DateOnly.FromDateTime((timeProvider ?? TimeProvider.System).GetUtcNow().DateTime);
    }
}

using ZensaLix.Domain.Enums;

namespace ZensaLix.Domain.Services;

/// <summary>
/// Calculates daily on-demand consumption budgets based on license tier and purchase scale.
/// Pure calculation logic with zero impact or infrastructure dependencies.
/// </summary>
public static class AdHocQuotaPolicy
{
    /// <summary>
    /// Ceiling division by this value: 0 servers give 0 checks, 1 to 10 give 1, 11 give 2, 25 give
    /// 3.
    /// </summary>
    private const int ServersPerAdHocCheck = 10;

    /// <summary>
    /// Calculates the absolute daily on-demand health-check allowance.
    /// </summary>
    /// <param name="tier">Purchased license tier.</param>
    /// <param name="isActiveCommercial">True for active commercial licenses, false for trials/expired.</param>
    /// <param name="maxServers">Maximum purchased virtual servers allowance.</param>
    /// <returns>Maximum daily executions. Returns null if unlimited (Enterprise). Returns 0 if blocked (Trials/Expired).</returns>
    public static int? CalculateDailyLimit(LicenseTier tier, bool isActiveCommercial, int maxServers)
    {
        // Blocked licenses get 0 whatever their tier or server count.
        if (!isActiveCommercial || tier == LicenseTier.Trial)
        {
            return 0;
        }

        // Negative counts and int.MaxValue are treated as unlimited, like Enterprise.
        if (tier == LicenseTier.Enterprise || maxServers < 0 || maxServers == int.MaxValue)
        {
            return null; // Unlimited
        }

        // Ceiling-based mathematical enterprise scaling: for every 10 licenses, 1 on-demand execution per day
        return (maxServers + ServersPerAdHocCheck - 1) / ServersPerAdHocCheck;
    }
}

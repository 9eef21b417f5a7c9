/*
 * Runs a one-off license server check against a host and port under a daily quota. The input
 * becomes a ServerTarget, the quota service decides whether a check may run, and the check goes to
 * the core check use case flagged as ad hoc. Quota is consumed only when the server reports
 * Online. Each outcome after validation goes to the optional audit service, and usage is read
 * again so the response carries the updated counts.
 */
using ZensaLix.Application.Services;
using ZensaLix.Application.UseCases.CheckLicense;
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Enums;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Application.UseCases.AdHocCheck;

/// <summary>
/// Executes point-in-time "Quick Check" license polling operations with daily quota
/// enforcement and activity audit recording.
/// </summary>
public sealed class AdHocCheckUseCase : IAdHocCheckUseCase
{
    private readonly ICheckLicenseUseCase _checkLicenseUseCase;
    private readonly IAdHocQuotaService _quotaService;
    /// <summary>
    /// Optional: when it is null, LogAsync returns at once, so quota handling and the check still
    /// run without any audit record.
    /// </summary>
    private readonly IActivityAuditService? _auditService;

    public AdHocCheckUseCase(
        ICheckLicenseUseCase checkLicenseUseCase,
        IAdHocQuotaService quotaService,
        IActivityAuditService? auditService = null)
    {
        _checkLicenseUseCase = checkLicenseUseCase;
        _quotaService = quotaService;
        _auditService = auditService;
    }

    public async Task<Result<AdHocCheckResponseDto>> ExecuteAsync(
        AdHocCheckCommand command,
        CancellationToken cancellationToken = default)
    {
        // 1. Validate target parameters
        var targetResult = ServerTarget.Create(command.Host, command.Port);
        // An invalid host or port returns here, before any quota lookup. Nothing is logged because
        // LogAsync needs a valid target.
        if (targetResult.IsFailure)
        {
            return Result<AdHocCheckResponseDto>.Failure(targetResult.Error);
        }

        var target = targetResult.Value;

        // 2. Retrieve usage and quotas
        var usage = await _quotaService.GetUsageAsync(cancellationToken);

        if (!usage.CanExecuteAdHoc)
        {
            // An allowance of zero yields AdHoc.NotAvailable. Any other blocked case, for example
            // a maximum of 5, yields AdHoc.DailyQuotaExceeded with "(5 per day)" in the message.
            Error error = usage.MaxChecksAllowed == 0
                ? Error.Failure("AdHoc.NotAvailable", "Quick Check requires an active Professional or Enterprise license.")
                : Error.Failure(
                    "AdHoc.DailyQuotaExceeded",
                    $"Daily Quick Check limit reached ({usage.MaxChecksAllowed} per day). Try again tomorrow or upgrade your license.");

            await LogAsync($"Quick Check blocked for target '{target}': {error.Message}", target, false, cancellationToken);
            return Result<AdHocCheckResponseDto>.Failure(error);
        }

        // 3. Perform the check via the core check engine
        var checkResult = await _checkLicenseUseCase.ExecuteAsync(
            new CheckLicenseCommand(
                Target: target,
                LmutilPathOverride: command.LmutilPathOverride,
                IsAdHoc: true),
        cancellationToken);

        // A failed check is audited and returned without recording quota use.
        if (checkResult.IsFailure)
        {
            await LogAsync($"Quick Check failed for target '{target}': {checkResult.Error.Message}", target, false, cancellationToken);
            return Result<AdHocCheckResponseDto>.Failure(checkResult.Error);
        }

        // 4. Record successful execution
        if (checkResult.Value.Status == ServerHealthStatus.Online)
        {
            // Only an Online result counts against the daily quota. Any other status still returns
            // success but uses no quota.
            await _quotaService.RecordSuccessAsync(cancellationToken);
        }

        // The succeeded flag mirrors the Online test, so a completed check with any other status
        // is logged as unsuccessful.
        await LogAsync($"Quick Check executed for target '{target}'. Result: {checkResult.Value.Status}", target, checkResult.Value.Status == ServerHealthStatus.Online, cancellationToken);

        // Refresh usage state
        var refreshedUsage = await _quotaService.GetUsageAsync(cancellationToken);

        return Result<AdHocCheckResponseDto>.Success(
            new AdHocCheckResponseDto(checkResult.Value, refreshedUsage));
    }

    private async Task LogAsync(string description, ServerTarget target, bool succeeded, CancellationToken cancellationToken)
    {
        if (_auditService is null)
        {
            return;
        }

        await _auditService.LogActionAsync(
            ActivityActionKind.AdHocCheckExecuted,
            description,
            target.ToString(),
            succeeded,
            cancellationToken: cancellationToken);
    }
}

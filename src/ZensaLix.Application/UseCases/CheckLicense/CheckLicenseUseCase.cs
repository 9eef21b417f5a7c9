/*
 * Runs one license check from start to finish. It resolves a stored server or an ad-hoc target and
 * its vendor, enforces quota for non-ad-hoc checks and confirms the lmutil binary for FlexNet. It
 * then runs the vendor's runner, parses the output with the vendor's parser, records health on
 * stored servers and maps the snapshot into response DTOs with a size-capped raw output. The
 * quota, binary-locator and audit services are optional, and a null one skips its step. Each
 * failure after target resolution is audited as unsuccessful before a failed Result returns; the
 * success audit comes last.
 */
using ZensaLix.Domain.Enums;
using ZensaLix.Application.Configuration;
using ZensaLix.Application.Contracts;
using ZensaLix.Application.Services;
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Repositories;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Application.UseCases.CheckLicense;

/// <summary>
/// Core use case to execute a vendor daemon license inspection, parse raw outputs via Anti-Corruption Layer,
/// and map model data streams safely to client data transfer objects.
/// </summary>
public sealed class CheckLicenseUseCase : ICheckLicenseUseCase
{
    private readonly ILicenseServerRepository _serverRepository;
    private readonly ILicenseRunnerFactory _runnerFactory;
    private readonly ILicenseParserFactory _parserFactory;
    /// <summary>
    /// A null locator, audit service or quota service turns off the binary probe, audit logging or
    /// quota check respectively.
    /// </summary>
    private readonly ILicenseBinaryLocator? _binaryLocator;
    private readonly IActivityAuditService? _auditService;
    private readonly IServerQuotaService? _quotaService;
    private readonly RunnerOptions _options;
    private readonly TimeProvider _timeProvider;

    public CheckLicenseUseCase(
        ILicenseServerRepository serverRepository,
        ILicenseRunnerFactory runnerFactory,
        ILicenseParserFactory parserFactory,
        RunnerOptions options,
        TimeProvider? timeProvider = null,
        ILicenseBinaryLocator? binaryLocator = null,
        IActivityAuditService? auditService = null,
        IServerQuotaService? quotaService = null)
    {
        _serverRepository = serverRepository;
        _runnerFactory = runnerFactory;
        _parserFactory = parserFactory;
        _options = options;
        // Defaults to the system clock; an injected provider controls the checkedAt timestamp used
        // throughout ExecuteAsync.
        _timeProvider = timeProvider ?? TimeProvider.System;
        _binaryLocator = binaryLocator;
        _auditService = auditService;
        _quotaService = quotaService;
    }

    /// <inheritdoc />
    public async Task<Result<LicenseCheckResponseDto>> ExecuteAsync(
        CheckLicenseCommand command,
        CancellationToken cancellationToken = default)
    {
        // -----------------------------------------------------------------
        // Step 1: Resolve configured persisted server or construct ad-hoc profile
        // -----------------------------------------------------------------
        LicenseServer? server = null;
        // Both are assigned on each branch that continues; the third branch returns, so they are
        // definitely set after the if chain.
        ServerTarget target;
        LicenseVendor vendor;

        // A ServerId takes precedence: when present, the command's Target and Vendor are ignored
        // and the stored server's values are used.
        if (command.ServerId.HasValue)
        {
            server = await _serverRepository.GetByIdAsync(command.ServerId.Value, cancellationToken);
            // An unknown id fails before any audit entry is written, as does the invalid-input
            // branch below.
            if (server is null)
            {
                return Result<LicenseCheckResponseDto>.Failure(
                    Error.Failure("Server.NotFound", $"Server with Id '{command.ServerId.Value}' was not found."));
            }

            target = server.Target;
            vendor = server.Vendor;
        }
        else if (command.Target.HasValue && !command.Target.Value.IsEmpty)
        {
            // Reached only for a non-empty target; an empty one falls through to the invalid-input
            // failure.
            target = command.Target.Value;
            vendor = command.Vendor ?? LicenseVendor.FlexNet; // Default to Flexera unless stated otherwise
        }
        else
        {
            return Result<LicenseCheckResponseDto>.Failure(
                Error.Failure("CheckLicense.InvalidInput", "ServerId or valid Target must be provided for license check."));
        }

        // The command's IsAdHoc flag, not whether a ServerId was given, decides the action kind
        // for every audit entry in this run.
        var auditAction = command.IsAdHoc ? ActivityActionKind.AdHocCheckExecuted : ActivityActionKind.ManualCheckExecuted;

        // -----------------------------------------------------------------
        // Step 2: Validate tenant quota limits (if registered server)
        // -----------------------------------------------------------------
        if (_quotaService != null && !command.IsAdHoc)
        {
            // ServerId can still be null here when a non-ad-hoc check names only a target, so the
            // quota service receives both the id and the target.
            var quotaValidation = await _quotaService.ValidateServerCheckAllowedAsync(command.ServerId, target, cancellationToken);
            if (quotaValidation.IsFailure)
            {
                if (_auditService != null)
                {
                    await _auditService.LogActionAsync(
                        auditAction,
                        "Server check blocked: server exceeds active license quota.",
                        target.ToString(),
                        false,
                        null,
                        cancellationToken);
                }
                // The quota service's own error is passed through unchanged.
                return Result<LicenseCheckResponseDto>.Failure(quotaValidation.Error);
            }
        }

        // -----------------------------------------------------------------
        // Step 3: Check binary availability for 'lmutil' (if FlexLM vendor)
        // -----------------------------------------------------------------
        if (_binaryLocator != null && vendor == LicenseVendor.FlexNet)
        {
            // Path precedence is the command override, then the configured path from
            // RunnerOptions; other vendors skip this probe entirely.
            var binaryResolution = _binaryLocator.LocateBinary(command.LmutilPathOverride ?? _options.ConfiguredLmutilPath);
            if (!binaryResolution.Found)
            {
                if (_auditService != null)
                {
                    await _auditService.LogActionAsync(
                        auditAction,
                        $"License check failed for target '{target}'. Binary 'lmutil' not found.",
                        target.ToString(),
                        false,
                        null,
                        cancellationToken);
                }
                // The probed paths travel with the error so the caller can show where the binary
                // was looked for.
                return Result<LicenseCheckResponseDto>.Failure(
                    Error.Failure("Runner.BinaryNotFound",
                        "The 'lmutil' executable was not found. BYOB model requires the utility to be present on the system.",
                        binaryResolution.ProbedPaths));
            }
        }

        // Execute vendor daemon query
        var timeout = command.TimeoutOverride ?? server?.CustomTimeout ?? _options.EffectiveTimeout;
        // The timeout resolves in order: command override, the stored server's CustomTimeout, then
        // RunnerOptions.EffectiveTimeout. For example, an ad-hoc check without an override has no
        // server, so it gets the options value.
        var runner = _runnerFactory.GetRunner(vendor);
        var rawOutput = await runner.RunAsync(target, timeout, cancellationToken);

        // A run counts as a missing tool only when three conditions hold: the exit code is -1, the
        // run did not time out, and stderr says "not found" in English or Portuguese. Every other
        // run, failed or not, goes on to the parser.
        if (rawOutput.ExitCode == -1 && !rawOutput.TimedOut && (rawOutput.StandardError.Contains("not found", StringComparison.OrdinalIgnoreCase) || rawOutput.StandardError.Contains("não encontrado", StringComparison.OrdinalIgnoreCase)))
        {
            if (_auditService != null)
            {
                await _auditService.LogActionAsync(
                    auditAction,
                    $"License check tool not found for target '{target}'.",
                    target.ToString(),
                    false,
                    null,
                    cancellationToken);
            }
            return Result<LicenseCheckResponseDto>.Failure(
                Error.Failure("Runner.ToolNotFound", rawOutput.StandardError));
        }

        // Invoke ACL parsers strictly via factory
        var parser = _parserFactory.GetParser(vendor);
        // The parser gets the whole raw output, including exit code and timeout flag, and returns
        // either a snapshot or an error.
        var parseResult = parser.Parse(rawOutput);

        if (parseResult.IsFailure)
        {
            if (_auditService != null)
            {
                await _auditService.LogActionAsync(
                    auditAction,
                    $"License check failed to parse output for target '{target}'.",
                    target.ToString(),
                    false,
                    null,
                    cancellationToken);
            }
            return Result<LicenseCheckResponseDto>.Failure(parseResult.Error);
        }

        // Non-null because the failure case returned above.
        var snapshot = parseResult.Value!;
        // This one timestamp serves the health update, the expiry evaluation and the response, so
        // all three agree.
        var checkedAt = _timeProvider.GetUtcNow();

        // Update server registration with resolved status (if registered)
        if (server is not null)
        {
            // Health is persisted only after a successful parse; runs that fail earlier leave the
            // stored server unchanged.
            server.UpdateHealth(snapshot.Status, checkedAt);
            await _serverRepository.UpsertAsync(server, cancellationToken);
        }

        // Map features to data transfer objects safely
        var features = snapshot.Features.Select(f =>
        {
            // Sessions are copied field by field into DTOs and materialized with ToList, so the
            // response holds no deferred queries over the snapshot.
            var sessions = f.ActiveSessions.Select(s => new ActiveSessionDto(
                s.Username,
                s.Workstation,
                s.Display,
                s.CheckedOutAt,
                s.TokenCount,
                s.Handle,
                s.IsBorrowed,
                s.BorrowDuration)).ToList();

            // Near-exhaustion uses a fixed 85 percent threshold, and expiry is judged against
            // checkedAt rather than a fresh clock read.
            return new LicenseFeatureDto(
                f.Name,
                f.Version,
                f.TotalLicenses,
                f.UsedLicenses,
                f.AvailableLicenses,
                f.UtilizationPercentage,
                f.BorrowedLicenses,
                f.IsExhausted,
                f.IsNearExhaustion(85d),
                f.IsUncounted,
                sessions,
                f.ExpirationDate,
                f.IsPermanent,
                f.IsExpired(checkedAt),
                f.VendorDaemon);
        }).ToList();

        // Stderr is included only when it has non-whitespace content; then both streams are
        // labelled, stderr first.
        var combinedRawOutput = string.IsNullOrWhiteSpace(rawOutput.StandardError)
            ? rawOutput.StandardOutput
            : $"[STDERR]\n{rawOutput.StandardError}\n\n[STDOUT]\n{rawOutput.StandardOutput}";

        // Limit massive payloads to a safe threshold (256 KB) for best UX performance in the client
        const int MaxPayloadSize = 256 * 1024;
        // The limit counts string characters: 256 * 1024 = 262,144 of them.
        if (combinedRawOutput.Length > MaxPayloadSize)
        {
            // The code keeps the tail of the output and prepends the marker, so the result is
            // exactly MaxPayloadSize characters long and the beginning of the output is what gets
            // dropped.
            combinedRawOutput = "[... output truncated by ZensaLix for exceeding 256 KB safety limit ...]\n" +
                                combinedRawOutput[^(MaxPayloadSize - "[... output truncated by ZensaLix for exceeding 256 KB safety limit ...]\n".Length)..];
        }

        var response = new LicenseCheckResponseDto(
            target,
            snapshot.Status,
            snapshot.ServerVersion,
            rawOutput.ExecutionDuration,
            checkedAt,
            features,
            snapshot.RawErrorDiagnosis,
            rawOutput.TimedOut,
            combinedRawOutput);

        // The success entry reports the parsed status, which can itself be unhealthy; success here
        // means the check ran and its output parsed.
        if (_auditService != null)
        {
            await _auditService.LogActionAsync(
                auditAction,
                $"Checked license for target '{target}'. Status: {snapshot.Status}.",
                target.ToString(),
                true,
                null,
                cancellationToken);
        }

        return Result<LicenseCheckResponseDto>.Success(response);
    }
}

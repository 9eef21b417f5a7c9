using ZensaLix.Domain.Common;
using ZensaLix.Domain.ValueObjects;
using ZensaLix.Domain.Repositories;
using ZensaLix.Application.Contracts;
using ZensaLix.Application.Services;
using ZensaLix.Domain.Enums;

namespace ZensaLix.Application.UseCases.License;

/// <summary>
/// Activates a license by verifying, validating, and persisting the license text.
/// </summary>
public sealed class ActivateLicenseUseCase : IActivateLicenseUseCase
{
    private readonly IHardwareFingerprintGenerator _fingerprintGenerator;
    private readonly ILicenseVerificationService _verificationService;
    private readonly ILicenseStorageService _storageService;
    private readonly IGetLicenseStatusUseCase _getStatusUseCase;
    private readonly IActivityAuditService _auditService;

    /// <summary>
    /// Initializes a new instance of the <see cref="ActivateLicenseUseCase"/> class.
    /// </summary>
    /// <param name="fingerprintGenerator">The fingerprint generator service.</param>
    /// <param name="verificationService">The license verification service.</param>
    /// <param name="storageService">The license storage service.</param>
    /// <param name="getStatusUseCase">The use case to get license statuses.</param>
    /// <param name="auditService">The activity audit service.</param>
    public ActivateLicenseUseCase(
        IHardwareFingerprintGenerator fingerprintGenerator,
        ILicenseVerificationService verificationService,
        ILicenseStorageService storageService,
        IGetLicenseStatusUseCase getStatusUseCase,
        IActivityAuditService auditService)
    {
        _fingerprintGenerator = fingerprintGenerator;
        _verificationService = verificationService;
        _storageService = storageService;
        _getStatusUseCase = getStatusUseCase;
        _auditService = auditService;
    }

    /// <summary>
    /// Executes the activation workflow for a raw license text string.
    /// </summary>
    public async Task<Result<LicenseStatusDto>> ExecuteAsync(string licenseText, CancellationToken cancellationToken = default)
    {
        // Empty or whitespace text is rejected before any fingerprint or storage access.
        if (string.IsNullOrWhiteSpace(licenseText))
        {
            return Result<LicenseStatusDto>.Failure(Error.Failure("License.EmptyKey", "License text cannot be empty."));
        }

        var hwid = _fingerprintGenerator.GenerateFingerprint();
        var now = DateTimeOffset.UtcNow;
        var lastVerified = await _storageService.GetLastVerifiedUtcAsync(cancellationToken);

        // Verification receives the machine fingerprint, the current time and the previously
        // recorded verification time.
        var verifyResult = _verificationService.VerifyLicenseText(licenseText, hwid, now, lastVerified);
        if (verifyResult.IsFailure)
        {
            return Result<LicenseStatusDto>.Failure(verifyResult.Error);
        }

        // The text is saved only after verification succeeds, so rejected input never replaces a
        // stored license.
        var saveResult = await _storageService.SaveLicenseAsync(licenseText, cancellationToken);
        if (saveResult.IsFailure)
        {
            return Result<LicenseStatusDto>.Failure(saveResult.Error);
        }

        // The verification time is recorded only once the license is stored. A failed save leaves
        // the previous timestamp untouched.
        await _storageService.RecordVerificationTimestampAsync(now, cancellationToken);

        var cert = verifyResult.Value;
        await _auditService.LogActionAsync(
            ActivityActionKind.AppLicenseActivated,
            $"Commercial license activated for {cert.CustomerName} ({cert.Tier})",
            cancellationToken: cancellationToken);

        // Status is rebuilt from storage rather than from the certificate, so the response matches
        // what later status queries return.
        var statusDto = await _getStatusUseCase.ExecuteAsync(cancellationToken);
        return Result<LicenseStatusDto>.Success(statusDto);
    }
}

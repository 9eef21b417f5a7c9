/*
 * Builds the license status shown for this machine from the hardware fingerprint, the number of
 * stored servers and the active license. A failed load, a missing license or a failed validation
 * falls back to a Community Edition status capped at CommunityMaxServers. Only a license that
 * passes validation against the fingerprint, the current time and the last recorded verification
 * time produces a commercial status, and only then is a new verification time recorded. The server
 * count is reported in every case.
 */
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.ValueObjects;
using ZensaLix.Domain.Repositories;
using ZensaLix.Domain.Enums;
using ZensaLix.Application.Contracts;

namespace ZensaLix.Application.UseCases.License;

/// <summary>
/// Calculates the current license status, validating the digital signature and hardware binding.
/// </summary>
public sealed class GetLicenseStatusUseCase : IGetLicenseStatusUseCase
{
    /// <summary>
    /// Gets the maximum number of servers allowed in the community edition.
    /// </summary>
    public const int CommunityMaxServers = 1;

    private readonly IHardwareFingerprintGenerator _fingerprintGenerator;
    private readonly ILicenseStorageService _storageService;
    private readonly ILicenseServerRepository _serverRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetLicenseStatusUseCase"/> class.
    /// </summary>
    /// <param name="fingerprintGenerator">The fingerprint generator service.</param>
    /// <param name="storageService">The license storage service.</param>
    /// <param name="serverRepository">The license server repository.</param>
    public GetLicenseStatusUseCase(
        IHardwareFingerprintGenerator fingerprintGenerator,
        ILicenseStorageService storageService,
        ILicenseServerRepository serverRepository)
    {
        _fingerprintGenerator = fingerprintGenerator;
        _storageService = storageService;
        _serverRepository = serverRepository;
    }

    /// <summary>
    /// Executes the use case to determine the current license status.
    /// </summary>
    public async Task<LicenseStatusDto> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        var hwid = _fingerprintGenerator.GenerateFingerprint();
        // The count comes from every stored server, so the status reports usage whether or not a
        // license is active.
        var servers = await _serverRepository.GetAllAsync(cancellationToken);
        var serverCount = servers.Count;

        // A failed load and an absent license are treated alike: both give a community status with
        // no validation error, so IsValid stays true.
        var loadResult = await _storageService.LoadActiveLicenseAsync(cancellationToken);
        if (loadResult.IsFailure || loadResult.Value is null)
        {
            return CreateCommunityDto(hwid.Value, serverCount);
        }

        var cert = loadResult.Value;
        var now = DateTimeOffset.UtcNow;
        var lastVerified = await _storageService.GetLastVerifiedUtcAsync(cancellationToken);

        // Validation receives the last recorded verification time; on failure the status is still
        // community, but its message is passed on and IsValid becomes false.
        var validateResult = cert.Validate(hwid, now, lastVerified);
        if (validateResult.IsFailure)
        {
            return CreateCommunityDto(hwid.Value, serverCount, validateResult.Error.Message);
        }

        // Recorded only after a successful validation, so the next call validates against this
        // check's time.
        await _storageService.RecordVerificationTimestampAsync(now, cancellationToken);

        int? daysUntilExpiration = null;
        // DaysRemaining stays null for perpetual licenses or ones with no expiry date.
        if (!cert.IsPerpetual && cert.ExpiresAt.HasValue)
        {
            var diff = cert.ExpiresAt.Value - now;
            // Days are rounded up and clamped at zero: 2.1 days left gives 3, and an expiry
            // already passed gives 0.
            daysUntilExpiration = (int)Math.Max(0, Math.Ceiling(diff.TotalDays));
        }

        return new LicenseStatusDto(
            CurrentHwid: hwid.Value,
            TierName: cert.Tier.ToString(),
            Tier: (int)cert.Tier,
            IsCommercial: true,
            IsValid: true,
            CustomerName: cert.CustomerName,
            CustomerEmail: cert.CustomerEmail,
            ExpiresAt: cert.ExpiresAt,
            DaysRemaining: daysUntilExpiration,
            MaxServersAllowed: cert.MaxServers,
            CurrentServersCount: serverCount);
    }

    /// <summary>
    /// IsValid depends only on whether a validation error was passed, so a plain missing license
    /// still counts as valid.
    /// </summary>
    private static LicenseStatusDto CreateCommunityDto(string hwid, int serverCount, string? validationError = null)
    {
        return new LicenseStatusDto(
            CurrentHwid: hwid,
            TierName: "Community Edition",
            Tier: (int)LicenseTier.Community,
            IsCommercial: false,
            IsValid: validationError == null,
            CustomerName: null,
            CustomerEmail: null,
            ExpiresAt: null,
            DaysRemaining: null,
            MaxServersAllowed: CommunityMaxServers,
            CurrentServersCount: serverCount,
            ValidationError: validationError);
    }
}

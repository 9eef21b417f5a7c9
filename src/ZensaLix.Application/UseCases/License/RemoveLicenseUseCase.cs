using ZensaLix.Domain.Common;
using ZensaLix.Application.Contracts;
using ZensaLix.Application.Services;
using ZensaLix.Domain.Enums;

namespace ZensaLix.Application.UseCases.License;

/// <summary>
/// Removes the active local license file, reverting to Community Edition.
/// </summary>
public sealed class RemoveLicenseUseCase : IRemoveLicenseUseCase
{
    private readonly ILicenseStorageService _storageService;
    private readonly IActivityAuditService _auditService;

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoveLicenseUseCase"/> class.
    /// </summary>
    /// <param name="storageService">The license storage service.</param>
    /// <param name="auditService">The activity audit service.</param>
    public RemoveLicenseUseCase(ILicenseStorageService storageService, IActivityAuditService auditService)
    {
        _storageService = storageService;
        _auditService = auditService;
    }

    /// <summary>
    /// Executes the license removal workflow.
    /// </summary>
    public async Task<Result<bool>> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        // If removal fails, the error is returned and nothing is audited.
        var result = await _storageService.RemoveLicenseAsync(cancellationToken);

        if (result.IsFailure)
        {
            return Result<bool>.Failure(result.Error);
        }

        await _auditService.LogActionAsync(
            ActivityActionKind.AppLicenseRemoved,
            "Commercial license removed, reverted to Community Edition",
            cancellationToken: cancellationToken);

        // The new Community status is not returned here; callers that need the new limits must
        // query the status again.
        return Result<bool>.Success(true);
    }
}

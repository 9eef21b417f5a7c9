using ZensaLix.Domain.Common;
using ZensaLix.Domain.Repositories;

namespace ZensaLix.Application.UseCases.ResetStartupServerStatus;

/// <summary>
/// Handles resetting temporary server statuses to Unknown on application startup.
/// </summary>
public sealed class ResetStartupServerStatusUseCase : IResetStartupServerStatusUseCase
{
    private readonly ILicenseServerRepository _repository;

    /// <summary>
    /// Initializes a new instance of the <see cref="ResetStartupServerStatusUseCase"/> class.
    /// </summary>
    /// <param name="repository">The license server repository.</param>
    public ResetStartupServerStatusUseCase(ILicenseServerRepository repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Executes the use case to reset active statuses.
    /// </summary>
    public async Task<Result<ResetStartupServerStatusResult>> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        // The repository's Value is taken as the number of servers reset, and this use case does
        // not change it.
        var resetResult = await _repository.ResetAllStatusesToUnknownAsync(cancellationToken);

        // The repository's error is forwarded as is, so the caller sees the original cause.
        if (resetResult.IsFailure)
        {
            return Result<ResetStartupServerStatusResult>.Failure(resetResult.Error);
        }

        var result = new ResetStartupServerStatusResult(resetResult.Value);
        return Result<ResetStartupServerStatusResult>.Success(result);
    }
}

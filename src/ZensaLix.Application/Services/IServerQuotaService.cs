using ZensaLix.Domain.Common;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Application.Services;

/// <summary>
/// Enforces active server seats quotas restricted by the currently active license.
/// </summary>
public interface IServerQuotaService
{
    /// <summary>
    /// Evaluates if the current environment has reached or exceeded the maximum allowed seats limit.
    /// </summary>
    Task<ServerQuotaEvaluation> EvaluateQuotaAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Validates whether a check against a server (even persisted or ad-hoc) is permitted under current quotas.
    /// If persisted servers exceed the limit, checks revert to pure ad-hoc assessments.
    /// </summary>
    Task<Result<bool>> ValidateServerCheckAllowedAsync(Guid? serverId, ServerTarget? target, CancellationToken cancellationToken = default);
}

/*
 * Splits the registered servers into active and paused sets under the license's server limit, then
 * uses that split to decide whether a check may run. EvaluateQuotaAsync reads the limit and every
 * server, orders them oldest first, and keeps the first N active. ValidateServerCheckAllowedAsync
 * calls it first, then resolves a server id or a target to success or a quota failure.
 */
using ZensaLix.Application.Contracts;
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Repositories;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Application.Services;

/// <summary>
/// With a non-negative limit the two sets do not overlap and together hold every server id; with a
/// negative limit every id is active and none paused.
/// </summary>
public sealed record ServerQuotaEvaluation(
    int MaxServersAllowed,
    int TotalServers,
    bool IsQuotaExceeded,
    IReadOnlySet<Guid> ActiveServerIds,
    IReadOnlySet<Guid> PausedServerIds
);

public sealed class ServerQuotaService : IServerQuotaService
{
    private readonly ILicenseServerRepository _serverRepository;
    private readonly ILicenseStateProvider _licenseStateProvider;

    public ServerQuotaService(ILicenseServerRepository serverRepository, ILicenseStateProvider licenseStateProvider)
    {
        _serverRepository = serverRepository;
        _licenseStateProvider = licenseStateProvider;
    }

    public async Task<ServerQuotaEvaluation> EvaluateQuotaAsync(CancellationToken cancellationToken = default)
    {
        // Ordering by CreatedAtUtc and then Id gives the same active/paused split on every call
        // for the same data, since ties on time are broken by Id.
        int maxAllowed = await _licenseStateProvider.GetMaxServersAllowedAsync(cancellationToken);
        var allServers = await _serverRepository.GetAllAsync(cancellationToken);

        // Sort servers determinisitically by CreatedAtUtc (oldest first), then by Id (lowest first)
        var sortedServers = allServers
            .OrderBy(s => s.CreatedAtUtc)
            .ThenBy(s => s.Id)
            .ToList();

        // A negative limit means no cap. Example: limit 2 with servers A, B, C created in that
        // order makes A and B active and C paused; limit 0 pauses every server.
        bool isUnlimited = maxAllowed < 0;

        // Active servers: first N (up to max)
        HashSet<Guid> activeServerIds = isUnlimited
            ? new HashSet<Guid>(sortedServers.Select(s => s.Id))
            : new HashSet<Guid>(sortedServers.Take(maxAllowed).Select(s => s.Id));

        // Paused servers: those beyond the limit
        HashSet<Guid> pausedServerIds = isUnlimited
            ? new HashSet<Guid>()
            : new HashSet<Guid>(sortedServers.Skip(maxAllowed).Select(s => s.Id));

        // TotalServers counts paused servers too; IsQuotaExceeded is true only with a non-negative
        // limit and more servers than it allows.
        return new ServerQuotaEvaluation(
            maxAllowed,
            allServers.Count,
            !isUnlimited && allServers.Count > maxAllowed,
            activeServerIds,
            pausedServerIds
        );
    }

    public async Task<Result<bool>> ValidateServerCheckAllowedAsync(
        Guid? serverId,
        ServerTarget? target,
        CancellationToken cancellationToken = default)
    {
        var evaluation = await EvaluateQuotaAsync(cancellationToken);

        // If serverId is given, it's an existing registered server
        if (serverId.HasValue)
        {
            if (evaluation.PausedServerIds.Contains(serverId.Value))
            {
                return Result<bool>.Failure(Error.Failure(
                    "Server.PausedByQuota",
                    $"Server is paused because current license allows monitoring up to {evaluation.MaxServersAllowed} servers. Upgrade license to activate."
                ));
            }
            return Result<bool>.Success(true);
        }

        // If target is given, look it up among the registered servers
        if (target.HasValue && !target.Value.IsEmpty)
        {
            var allServers = await _serverRepository.GetAllAsync(cancellationToken);
            // Target matching uses value equality against each registered server's Target.
            var existingServer = allServers.FirstOrDefault(s => s.Target.Equals(target.Value));
            if (existingServer != null)
            {
                if (evaluation.PausedServerIds.Contains(existingServer.Id))
                {
                    return Result<bool>.Failure(Error.Failure(
                        "Server.PausedByQuota",
                        $"Server '{existingServer.DisplayName}' is paused because current license allows monitoring up to {evaluation.MaxServersAllowed} servers. Upgrade license to activate."
                    ));
                }
                return Result<bool>.Success(true);
            }

            // New adhoc target — check if there's space for it
            int maxAllowed = evaluation.MaxServersAllowed;
            // An unregistered target needs a free slot: with limit 3 and 3 servers it fails, with
            // 2 servers it passes; limit 0 rejects every new target, and a negative limit skips
            // this check.
            if (maxAllowed >= 0 && allServers.Count >= maxAllowed)
            {
                return Result<bool>.Failure(Error.Failure(
                    "Quota.Exceeded",
                    $"License quota limit reached ({evaluation.MaxServersAllowed} servers allowed). Cannot query unlisted server target '{target.Value}'."
                ));
            }

            return Result<bool>.Success(true);
        }

        // With no id and no non-empty target there is nothing to restrict.
        return Result<bool>.Success(true);
    }
}

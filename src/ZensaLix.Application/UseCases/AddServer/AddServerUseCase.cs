/*
 * Validates a request to register a license server and rejects a host or alias already used on the
 * same port. It then enforces the licensed server count, builds the entity, saves it and writes an
 * audit entry. Each step returns a failed Result at the first problem, so nothing is saved unless
 * every earlier check passes. The audit entry is written only after a successful upsert.
 */
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Enums;
using ZensaLix.Domain.Repositories;
using ZensaLix.Domain.ValueObjects;
using ZensaLix.Application.Services;
using ZensaLix.Application.Contracts;

namespace ZensaLix.Application.UseCases.AddServer;

public sealed class AddServerUseCase(
    ILicenseServerRepository repository,
    IActivityAuditService auditService,
    ILicenseStateProvider licenseStateProvider = null!) : IAddServerUseCase
{
    public async Task<Result<LicenseServer>> ExecuteAsync(
        AddServerCommand command,
        CancellationToken cancellationToken = default)
    {
        // 1. Validation de la cible
        if (string.IsNullOrWhiteSpace(command.DisplayName) || command.DisplayName.Trim().Length < 2)
        {
            return Result<LicenseServer>.Failure(Error.Failure(
                "Server.InvalidDisplayName",
                "Display name must have at least 2 characters."));
        }

        // A null host is passed as an empty string, leaving validation to ServerTarget.Create.
        var targetResult = ServerTarget.Create(command.Host?.Trim() ?? string.Empty, command.Port);
        if (targetResult.IsFailure)
        {
            return Result<LicenseServer>.Failure(targetResult.Error);
        }

        var target = targetResult.Value;

        // 2. Check for timeout value
        TimeSpan? timeout = null;
        if (command.CustomTimeoutSeconds.HasValue)
        {
            // The accepted range is 1 to 300 inclusive, so 0 or 301 fails. When no value is given,
            // timeout stays null.
            if (command.CustomTimeoutSeconds.Value < 1 || command.CustomTimeoutSeconds.Value > 300)
            {
                return Result<LicenseServer>.Failure(Error.Failure(
                    "Server.InvalidTimeout",
                    "Custom timeout must be between 1 and 300 seconds."));
            }

            timeout = TimeSpan.FromSeconds(command.CustomTimeoutSeconds.Value);
        }

        // 3. Détection des conflits (exacte et collision d'alias)
        var exists = await repository.ExistsAsync(target, cancellationToken);
        // The second query runs only when there is no exact host and port match. It catches the
        // host colliding with another server's alias on the same port.
        if (!exists)
        {
            // Vérifier si le host principal ou l'un de ses alias entre en collision avec un autre serveur sur le même port
            exists = await repository.IsHostOrAliasInUseAsync(target.Host, target.Port, cancellationToken: cancellationToken);
        }

        if (exists)
        {
            return Result<LicenseServer>.Failure(Error.Conflict(
                "Server.AlreadyExists",
                $"Host '{target.Host}' or an existing alias is already registered on port {target.Port}."));
        }

        if (command.Aliases is not null)
        {
            // Blank aliases are skipped here but still passed unchanged to LicenseServer.Create.
            // The first alias found in use stops the request with its own error code.
            foreach (var alias in command.Aliases.Where(a => !string.IsNullOrWhiteSpace(a)))
            {
                if (await repository.IsHostOrAliasInUseAsync(alias, target.Port, cancellationToken: cancellationToken))
                {
                    return Result<LicenseServer>.Failure(Error.Conflict(
                        "Server.AliasConflict",
                        $"The alias '{alias}' is already registered on port {target.Port}."));
                }
            }
        }

        // 4. Check if license limit reached
        if (licenseStateProvider is not null)
        {
            // The limit check is skipped when no license state provider was supplied. A maximum of
            // 0 or below imposes no cap. With a maximum of 3 and 3 servers stored, the fourth is
            // rejected.
            var maxAllowed = await licenseStateProvider.GetMaxServersAllowedAsync(cancellationToken);
            if (maxAllowed > 0)
            {
                // All stored servers are loaded just to count them.
                var allServers = await repository.GetAllAsync(cancellationToken);
                if (allServers.Count >= maxAllowed)
                {
                    return Result<LicenseServer>.Failure(Error.Failure(
                        "License.ServerLimitExceeded",
                        $"License limit reached ({maxAllowed} servers max). Upgrade to Professional or Enterprise to monitor more servers."));
                }
            }
        }

        // 5. Construction de l'entité
        var id = Guid.NewGuid();
        
        IReadOnlyList<ServerTag>? tags = null;
        // Null Tags leaves tags null, while an empty list gives an empty list. Any invalid tag
        // fails the whole request before anything is saved.
        if (command.Tags is not null)
        {
            var tagsList = new List<ServerTag>();
            foreach (var tDto in command.Tags)
            {
                var tagResult = ServerTag.Create(tDto.Name, tDto.Color);
                if (tagResult.IsFailure)
                {
                    return Result<LicenseServer>.Failure(tagResult.Error);
                }
                tagsList.Add(tagResult.Value);
            }
            tags = tagsList;
        }

        // The vendor is fixed to FlexNet, and a blank scope is stored as null.
        var result = LicenseServer.Create(
            id,
            target,
            command.DisplayName.Trim(),
            LicenseVendor.FlexNet,
            string.IsNullOrWhiteSpace(command.Scope) ? null : command.Scope.Trim(),
            timeout,
            null, // CreatedAtUtc
            command.Aliases,
            tags);

        if (result.IsFailure)
        {
            return result;
        }

        var server = result.Value;
        // The favorite flag is applied after creation because Create takes no such argument.
        if (command.IsFavorite)
        {
            server.SetFavorite(true);
        }

        // 6. Persistance
        var persistence = await repository.UpsertAsync(server, cancellationToken);
        // When persistence fails, its error is returned and no audit entry is written.
        if (persistence.IsFailure)
        {
            return Result<LicenseServer>.Failure(persistence.Error);
        }

        // 7. Traçabilité (Audit)
        await auditService.LogActionAsync(
            ActivityActionKind.ServerCreated,
            $"Server '{server.DisplayName}' created ({server.Target}).",
            server.Target.ToString(),
            true,
            null,
            cancellationToken);

        // The result of the audit call is not checked before success is returned.
        return Result<LicenseServer>.Success(server);
    }
}

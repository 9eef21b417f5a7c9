/*
 * Validates an edit to an existing server, checks that its host and aliases are free on the target
 * port, and saves a rebuilt copy. Input checks run first, then the server is loaded, then
 * conflicts are queried, so a malformed request returns before the repository is touched. Any
 * failure returns at once and nothing is written. Only a successful upsert is followed by an audit
 * entry and returns the saved server.
 */
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Repositories;
using ZensaLix.Domain.ValueObjects;

using System.Linq;
using ZensaLix.Domain.Enums;
using ZensaLix.Application.Services;
using System.Collections.Generic;
namespace ZensaLix.Application.UseCases.UpdateServer;

public sealed class UpdateServerUseCase : IUpdateServerUseCase
{
    private readonly ILicenseServerRepository _repository;
    private readonly IActivityAuditService _auditService;

    public UpdateServerUseCase(ILicenseServerRepository repository, IActivityAuditService auditService)
    {
        _repository = repository;
        _auditService = auditService;
    }

    public async Task<Result<LicenseServer>> ExecuteAsync(UpdateServerCommand command, CancellationToken cancellationToken = default)
    {
        // Validations
        if (string.IsNullOrWhiteSpace(command.DisplayName) || command.DisplayName.Trim().Length < 2)
        {
            // The length is measured after trimming, so " a " trims to "a", has length 1 and is
            // rejected.
            return Result<LicenseServer>.Failure(Error.Failure("Server.InvalidDisplayName", "Display name must have at least 2 characters."));
        }

        // A null host becomes an empty string, so host and port validation is left wholly to
        // ServerTarget.Create and its error is passed back as is.
        var targetResult = ServerTarget.Create(command.Host?.Trim() ?? string.Empty, command.Port);
        if (targetResult.IsFailure)
        {
            return Result<LicenseServer>.Failure(targetResult.Error);
        }

        var target = targetResult.Value;

        // The bounds are inclusive, so 1 and 300 pass while 0 and 301 fail; a null timeout skips
        // the check.
        if (command.CustomTimeoutSeconds.HasValue &&
            (command.CustomTimeoutSeconds.Value < 1 || command.CustomTimeoutSeconds.Value > 300))
        {
            return Result<LicenseServer>.Failure(Error.Failure("Server.InvalidTimeout", "Custom timeout must be between 1 and 300 seconds."));
        }

        // A missing id returns NotFound before any conflict query is run.
        var server = await _repository.GetByIdAsync(command.ServerId, cancellationToken);
        if (server is null)
        {
            return Result<LicenseServer>.Failure(Error.NotFound("Server.NotFound", $"Server with id '{command.ServerId}' was not found."));
        }

        // Check host/alias duplicate across other entries
        if (await _repository.IsHostOrAliasInUseAsync(target.Host, target.Port, command.ServerId, cancellationToken))
        {
            return Result<LicenseServer>.Failure(Error.Conflict("Server.TargetConflict", $"Host '{target.Host}' or an existing alias is already registered on port {target.Port}."));
        }

        // Each non-blank alias is checked against the target port with this server's id excluded,
        // so the server's own entries do not count as conflicts; the first clash ends the update.
        if (command.Aliases is not null)
        {
            foreach (var alias in command.Aliases.Where(a => !string.IsNullOrWhiteSpace(a)))
            {
                if (await _repository.IsHostOrAliasInUseAsync(alias, target.Port, command.ServerId, cancellationToken))
                {
                    return Result<LicenseServer>.Failure(Error.Conflict("Server.AliasConflict", $"The alias '{alias}' is already registered on port {target.Port}."));
                }
            }
        }

        // Apply updates
        var updateResult = server.UpdateTarget(target);
        // These domain calls on the loaded server only gate the update; the object that gets saved
        // is rebuilt below from target and timeoutSpan.
        if (updateResult.IsFailure)
        {
            return Result<LicenseServer>.Failure(updateResult.Error);
        }

        // For example, 30 becomes a 30-second TimeSpan, while null gives a null span that clears
        // any custom timeout.
        var timeoutSpan = command.CustomTimeoutSeconds.HasValue ? TimeSpan.FromSeconds(command.CustomTimeoutSeconds.Value) : (TimeSpan?)null;
        var timeoutResult = server.SetCustomTimeout(timeoutSpan);
        if (timeoutResult.IsFailure)
        {
            return Result<LicenseServer>.Failure(timeoutResult.Error);
        }

        // Null Tags keeps the existing tags, but an empty list replaces them with none; one
        // invalid tag aborts the whole update.
        List<ServerTag>? tags = null;
        if (command.Tags is not null)
        {
            tags = new List<ServerTag>();
            foreach (var tag in command.Tags)
            {
                var tagResult = ServerTag.Create(tag.Name, tag.Color);
                if (tagResult.IsFailure) return Result<LicenseServer>.Failure(tagResult.Error);
                tags.Add(tagResult.Value);
            }
        }

        // Update metadata
        var updated = LicenseServer.Restore(
            server.Id,
            target,
            command.DisplayName.Trim(),
            server.Vendor,
            server.Status,
            server.LastCheckedAt,
            string.IsNullOrWhiteSpace(command.Scope) ? null : command.Scope.Trim(),
            timeoutSpan,
            server.IsFavorite,
            server.CreatedAtUtc,
            command.Aliases ?? server.Aliases,
            tags ?? server.Tags);

        // Id, vendor, status, last check time, favorite flag and creation time come from the
        // loaded server; a blank or whitespace-only scope is stored as null.
        var upsertResult = await _repository.UpsertAsync(updated, cancellationToken);
        if (upsertResult.IsFailure)
        {
            return Result<LicenseServer>.Failure(upsertResult.Error);
        }

        // The audit entry uses the new target as its subject and is written only after the upsert
        // has succeeded.
        await _auditService.LogActionAsync(ActivityActionKind.ServerUpdated, $"Server '{updated.DisplayName}' updated.", updated.Target.ToString(), true, null, cancellationToken);

        return Result<LicenseServer>.Success(updated);
    }
}

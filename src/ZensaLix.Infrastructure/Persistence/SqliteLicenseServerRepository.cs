using System.Globalization;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Enums;
using ZensaLix.Domain.Repositories;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Infrastructure.Persistence;

/// <summary>
/// SQLite-backed <see cref="ILicenseServerRepository"/>: the register of monitored license servers
/// in the license_servers table. Uses short-lived connections, parameterized Microsoft.Data.Sqlite
/// commands and ISO-8601 timestamps; tags and aliases are kept as JSON arrays.
/// </summary>
public sealed class SqliteLicenseServerRepository : ILicenseServerRepository
{
    /// <summary>
    /// Column order is part of the contract: QueryAsync reads by ordinal (0 id through 12
    /// created_at), so a column added or moved here must be matched there.
    /// </summary>
    private const string SelectColumns = """
        SELECT id, host, port, display_name, scope, vendor, custom_timeout_seconds, last_status,
               last_checked_at, is_favorite, tags_json, aliases_json, created_at
        FROM license_servers
        """;

    /// <summary>Matches a row on the port whose host or one of whose aliases equals $name (case-insensitive).</summary>
    private const string HostOrAliasCondition = """
        port = $port AND (host = $name COLLATE NOCASE
            OR EXISTS (SELECT 1 FROM json_each(aliases_json) WHERE value = $name COLLATE NOCASE))
        """;

    private readonly string _connectionString;

    public SqliteLicenseServerRepository(string connectionString)
    {
        _connectionString = connectionString;
    }

    public async Task<IReadOnlyList<LicenseServer>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // Favorites come first (is_favorite 1 before 0), then display names in order ignoring
        // case.
        return await QueryAsync($"{SelectColumns} ORDER BY is_favorite DESC, display_name COLLATE NOCASE ASC;", _ => { }, cancellationToken);
    }

    public async Task<LicenseServer?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Ids are stored as the 36-character "D" text form; writes and lookups must use the same
        // format or rows won't match.
        var rows = await QueryAsync($"{SelectColumns} WHERE id = $id;", p => p.AddWithValue("$id", id.ToString("D")), cancellationToken);
        return rows.FirstOrDefault();
    }

    public async Task<LicenseServer?> GetByTargetAsync(ServerTarget target, CancellationToken cancellationToken = default)
    {
        // An alias counts like the host, so this can find a server registered under another host
        // name; LIMIT 1 returns one row when several match.
        var rows = await QueryAsync(
            $"{SelectColumns} WHERE {HostOrAliasCondition} LIMIT 1;",
            p =>
            {
                p.AddWithValue("$port", target.Port);
                p.AddWithValue("$name", target.Host);
            },
            cancellationToken);
        return rows.FirstOrDefault();
    }

    /// <summary>
    /// Inserts a new row or overwrites every column of an existing id except created_at, which
    /// keeps its first value; updated_at is reset to now on every call.
    /// </summary>
    public async Task<Result<bool>> UpsertAsync(LicenseServer server, CancellationToken cancellationToken = default)
    {
        using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = new SqliteCommand(
            """
            INSERT INTO license_servers (
                id, port, host, display_name, scope, vendor, custom_timeout_seconds, last_status,
                last_checked_at, is_favorite, tags_json, aliases_json, created_at, updated_at
            ) VALUES (
                $id, $port, $host, $name, $scope, $vendor, $timeout, $status,
                $checked, $favorite, $tags, $aliases, $created, $updated
            )
            ON CONFLICT(id) DO UPDATE SET
                port = excluded.port,
                host = excluded.host,
                display_name = excluded.display_name,
                scope = excluded.scope,
                vendor = excluded.vendor,
                custom_timeout_seconds = excluded.custom_timeout_seconds,
                last_status = excluded.last_status,
                last_checked_at = excluded.last_checked_at,
                is_favorite = excluded.is_favorite,
                tags_json = excluded.tags_json,
                aliases_json = excluded.aliases_json,
                updated_at = excluded.updated_at;
            """,
            connection);
        command.Parameters.AddWithValue("$id", server.Id.ToString("D"));
        command.Parameters.AddWithValue("$port", server.Target.Port);
        command.Parameters.AddWithValue("$host", server.Target.Host);
        command.Parameters.AddWithValue("$name", server.DisplayName);
        command.Parameters.AddWithValue("$scope", (object?)server.Scope ?? DBNull.Value);
        command.Parameters.AddWithValue("$vendor", (int)server.Vendor);
        // Stored as whole seconds, truncated: 90.7 s is saved as 90 and reads back as 90 s.
        command.Parameters.AddWithValue("$timeout", server.CustomTimeout.HasValue ? (int)server.CustomTimeout.Value.TotalSeconds : DBNull.Value);
        command.Parameters.AddWithValue("$status", (int)server.Status);
        // The "O" format keeps the offset and fractional seconds, which DateTimeOffset.Parse in
        // QueryAsync reads back.
        command.Parameters.AddWithValue("$checked", server.LastCheckedAt.HasValue ? server.LastCheckedAt.Value.ToString("O") : DBNull.Value);
        command.Parameters.AddWithValue("$favorite", server.IsFavorite ? 1 : 0);
        // Tags are written with lowercase keys; the tag catalog rewrites them with Name/Color, and
        // both readers accept either.
        command.Parameters.AddWithValue("$tags", JsonSerializer.Serialize(server.Tags.Select(t => new { name = t.Name, color = t.Color })));
        command.Parameters.AddWithValue("$aliases", JsonSerializer.Serialize(server.Aliases));
        command.Parameters.AddWithValue("$created", server.CreatedAtUtc.ToString("O"));
        command.Parameters.AddWithValue("$updated", DateTimeOffset.UtcNow.ToString("O"));

        try
        {
            await command.ExecuteNonQueryAsync(cancellationToken);
        }
        catch (SqliteException ex) when (ex.SqliteErrorCode == SQLitePCL.raw.SQLITE_CONSTRAINT) // uq_servers_target
        {
            // SQLITE_CONSTRAINT is the primary code for every constraint kind, so any constraint
            // failure on this statement is reported as this conflict.
            return Result<bool>.Failure(Error.Conflict("Server.AlreadyExists", $"A server is already registered at '{server.Target}'."));
        }

        return Result<bool>.Success(true);
    }

    public async Task<Result<bool>> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Zero affected rows, including an id that never existed, becomes NotFound.
        var changed = await ExecuteAsync("DELETE FROM license_servers WHERE id = $id;", id, cancellationToken);
        return changed > 0
            ? Result<bool>.Success(true)
            : Result<bool>.Failure(Error.NotFound("Server.NotFound", $"Server with id '{id}' was not found."));
    }

    public async Task<Result<bool>> ToggleFavoriteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // 1 - is_favorite flips 0 and 1 in a single statement, so no read is needed first; it
        // relies on the column holding only 0 or 1.
        var changed = await ExecuteAsync("UPDATE license_servers SET is_favorite = 1 - is_favorite WHERE id = $id;", id, cancellationToken);
        return changed > 0
            ? Result<bool>.Success(true)
            : Result<bool>.Failure(Error.NotFound("Server.NotFound", $"Server with id '{id}' was not found."));
    }

    public async Task<bool> ExistsAsync(ServerTarget target, CancellationToken cancellationToken = default)
    {
        return await GetByTargetAsync(target, cancellationToken) is not null;
    }

    public async Task<bool> IsHostOrAliasInUseAsync(string hostOrAlias, int port, Guid? excludeServerId = null, CancellationToken cancellationToken = default)
    {
        using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = new SqliteCommand(
            $"SELECT 1 FROM license_servers WHERE ($exclude IS NULL OR id <> $exclude) AND {HostOrAliasCondition} LIMIT 1;",
            connection);
        command.Parameters.AddWithValue("$exclude", excludeServerId.HasValue ? excludeServerId.Value.ToString("D") : DBNull.Value);
        command.Parameters.AddWithValue("$port", port);
        // The name is trimmed here, while GetByTargetAsync passes target.Host unchanged.
        command.Parameters.AddWithValue("$name", hostOrAlias.Trim());

        return await command.ExecuteScalarAsync(cancellationToken) is not null;
    }

    public async Task<Result<int>> ResetAllStatusesToUnknownAsync(CancellationToken cancellationToken = default)
    {
        using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        // Rows already Unknown are left alone, so the returned count is only the rows whose status
        // actually changed.
        using var command = new SqliteCommand("UPDATE license_servers SET last_status = $unknown WHERE last_status <> $unknown;", connection);
        command.Parameters.AddWithValue("$unknown", (int)ServerHealthStatus.Unknown);

        return Result<int>.Success(await command.ExecuteNonQueryAsync(cancellationToken));
    }

    private async Task<int> ExecuteAsync(string sql, Guid id, CancellationToken cancellationToken)
    {
        using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = new SqliteCommand(sql, connection);
        command.Parameters.AddWithValue("$id", id.ToString("D"));
        return await command.ExecuteNonQueryAsync(cancellationToken);
    }

    private async Task<IReadOnlyList<LicenseServer>> QueryAsync(string sql, Action<SqliteParameterCollection> bind, CancellationToken cancellationToken)
    {
        using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = new SqliteCommand(sql, connection);
        bind(command.Parameters);
        using var reader = await command.ExecuteReaderAsync(cancellationToken);

        var servers = new List<LicenseServer>();
        while (await reader.ReadAsync(cancellationToken))
        {
            // Rows whose host and port no longer pass ServerTarget validation are skipped
            // silently, so GetByIdAsync can return null for a row that exists.
            var target = ServerTarget.Create(reader.GetString(1), reader.GetInt32(2));
            if (target.IsFailure)
            {
                continue;
            }

            // Restore takes its arguments in a different order than the columns are selected; map
            // each ordinal by its column name, not by position.
            servers.Add(LicenseServer.Restore(
                Guid.Parse(reader.GetString(0)),
                target.Value,
                reader.GetString(3),
                (LicenseVendor)reader.GetInt32(5),
                (ServerHealthStatus)reader.GetInt32(7),
                reader.IsDBNull(8) ? null : DateTimeOffset.Parse(reader.GetString(8), CultureInfo.InvariantCulture),
                reader.IsDBNull(4) ? null : reader.GetString(4),
                reader.IsDBNull(6) ? null : TimeSpan.FromSeconds(reader.GetInt32(6)),
                reader.GetInt32(9) == 1,
                DateTimeOffset.Parse(reader.GetString(12), CultureInfo.InvariantCulture),
                reader.IsDBNull(11) ? null : ParseAliases(reader.GetString(11)),
                reader.IsDBNull(10) ? null : ParseTags(reader.GetString(10))));
        }

        return servers;
    }

    /// <summary>
    /// Blank and null aliases are dropped. A root that is not an array, or a non-string entry,
    /// throws and fails the whole query.
    /// </summary>
    private static List<string> ParseAliases(string json)
    {
        using var doc = JsonDocument.Parse(json);
        return doc.RootElement.EnumerateArray()
            .Select(e => e.GetString())
            .Where(a => !string.IsNullOrWhiteSpace(a))
            .Select(a => a!)
            .ToList();
    }

    /// <summary>
    /// Unlike the tag catalog's parser, this one neither trims values nor swallows malformed JSON,
    /// which fails the whole query. A missing key passes null to ServerTag.Create, and only tags it
    /// accepts are kept.
    /// </summary>
    private static List<ServerTag> ParseTags(string json)
    {
        using var doc = JsonDocument.Parse(json);
        var tags = new List<ServerTag>();
        foreach (var element in doc.RootElement.EnumerateArray())
        {
            // tag_catalog rewrites ("Name"/"Color") and this repository's own ("name"/"color") are both read.
            string? name = element.TryGetProperty("name", out var n) || element.TryGetProperty("Name", out n) ? n.GetString() : null;
            string? color = element.TryGetProperty("color", out var c) || element.TryGetProperty("Color", out c) ? c.GetString() : null;

            var tag = ServerTag.Create(name!, color!);
            if (tag.IsSuccess)
            {
                tags.Add(tag.Value!);
            }
        }

        return tags;
    }
}

/*
 * Persists a catalog of named, colored tags in a SQLite tag_catalog table and keeps the copies of
 * those tags embedded as JSON arrays in license_servers.tags_json in step with it. Each public
 * method opens its own connection from the stored connection string, so calls share no connection
 * or transaction. Rename, color change and delete follow the same order inside one transaction
 * committed at the end: check the catalog, change it, then rewrite every server's tag JSON that
 * names the tag. Name matching ignores case throughout, through COLLATE NOCASE in SQL and
 * OrdinalIgnoreCase in C#. Timestamps are stored as round-trip "O" strings and parsed back with
 * the invariant culture.
 */
using System.Data;
using System.Globalization;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Repositories;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Infrastructure.Persistence;

/// <summary>
/// Holds only a connection string and a clock between calls, so one instance can serve any number
/// of calls.
/// </summary>
public sealed class SqliteTagCatalogRepository : ITagCatalogRepository
{
    private readonly string _connectionString;
    private readonly TimeProvider _timeProvider;

    public SqliteTagCatalogRepository(string connectionString, TimeProvider? timeProvider = null)
    {
        _connectionString = connectionString;
        // Supplies the updated_at stamp written by rename and color changes; a caller can pass a
        // fixed provider to control those stamps, and null falls back to the system clock.
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    /// <summary>
    /// Returns every catalog row ordered by name. Rows that TagCatalogItem.Restore rejects are left
    /// out silently, so the list can be shorter than the table.
    /// </summary>
    public async Task<IReadOnlyList<TagCatalogItem>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        const string sql = """
            SELECT name, color, created_at, updated_at
            FROM tag_catalog
            ORDER BY name ASC;
            """;

        await using var command = new SqliteCommand(sql, connection);
        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        var items = new List<TagCatalogItem>();
        while (await reader.ReadAsync(cancellationToken))
        {
            var name = reader.GetString(0);
            var color = reader.GetString(1);
            // A stored timestamp that DateTimeOffset.Parse cannot read throws here and ends the
            // whole call, not just this row.
            var createdAt = DateTimeOffset.Parse(reader.GetString(2), CultureInfo.InvariantCulture);
            var updatedAt = DateTimeOffset.Parse(reader.GetString(3), CultureInfo.InvariantCulture);

            var result = TagCatalogItem.Restore(name, color, createdAt, updatedAt);
            if (result.IsSuccess)
            {
                items.Add(result.Value!);
            }
        }

        return items;
    }

    /// <summary>
    /// Looks up one tag by trimmed name, ignoring case, so "  prod " finds a row stored as "Prod".
    /// Returns null both when no row matches and when Restore rejects the row found.
    /// </summary>
    public async Task<TagCatalogItem?> GetByNameAsync(string name, CancellationToken cancellationToken = default)
    {
        await using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        const string sql = """
            SELECT name, color, created_at, updated_at
            FROM tag_catalog
            WHERE name = $name COLLATE NOCASE
            LIMIT 1;
            """;

        await using var command = new SqliteCommand(sql, connection);
        command.Parameters.AddWithValue("$name", name.Trim());
        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        if (await reader.ReadAsync(cancellationToken))
        {
            var loadedName = reader.GetString(0);
            var color = reader.GetString(1);
            var createdAt = DateTimeOffset.Parse(reader.GetString(2), CultureInfo.InvariantCulture);
            var updatedAt = DateTimeOffset.Parse(reader.GetString(3), CultureInfo.InvariantCulture);

            var result = TagCatalogItem.Restore(loadedName, color, createdAt, updatedAt);
            return result.IsSuccess ? result.Value : null;
        }

        return null;
    }

    /// <summary>
    /// Inserts the item, or, when its name conflicts with an existing row, replaces only that row's
    /// color and updated_at and keeps the stored created_at. Name and color are written as the item
    /// holds them, without the trimming and lowercasing the other writers apply. A database error
    /// surfaces as an exception, not as a failure result.
    /// </summary>
    public async Task<Result<bool>> UpsertAsync(TagCatalogItem item, CancellationToken cancellationToken = default)
    {
        await using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        const string sql = """
            INSERT INTO tag_catalog (name, color, created_at, updated_at)
            VALUES ($name, $color, $createdAt, $updatedAt)
            ON CONFLICT(name) DO UPDATE SET
                color = excluded.color,
                updated_at = excluded.updated_at;
            """;

        await using var command = new SqliteCommand(sql, connection);
        command.Parameters.AddWithValue("$name", item.Name);
        command.Parameters.AddWithValue("$color", item.Color);
        // The "O" format keeps the offset and fractional seconds, so the readers'
        // DateTimeOffset.Parse restores the same instant.
        command.Parameters.AddWithValue("$createdAt", item.CreatedAt.ToString("O"));
        command.Parameters.AddWithValue("$updatedAt", item.UpdatedAt.ToString("O"));

        await command.ExecuteNonQueryAsync(cancellationToken);
        return Result<bool>.Success(true);
    }

    /// <summary>
    /// Renames a catalog tag and every embedded copy of it in license_servers. Fails with NotFound
    /// when the old name is absent and with Conflict when another tag already holds the new name.
    /// </summary>
    public async Task<Result<bool>> RenameAsync(string oldName, string newName, CancellationToken cancellationToken = default)
    {
        var trimmedOld = oldName.Trim();
        var trimmedNew = newName.Trim();

        await using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        // A failure returned before Commit disposes the transaction uncommitted, so none of this
        // call's changes are kept.
        await using var transaction = connection.BeginTransaction(IsolationLevel.Serializable);

        // 1. Check if old tag exists
        await using (var checkOldCmd = new SqliteCommand("SELECT color, created_at FROM tag_catalog WHERE name = $oldName COLLATE NOCASE LIMIT 1;", connection, transaction))
        {
            checkOldCmd.Parameters.AddWithValue("$oldName", trimmedOld);
            await using var reader = await checkOldCmd.ExecuteReaderAsync(cancellationToken);
            if (!await reader.ReadAsync(cancellationToken))
            {
                return Result<bool>.Failure(Error.NotFound("Tag.NotFound", $"Tag '{trimmedOld}' was not found."));
            }
        }

        // 2. Check if new name exists, and if it does, verify it's not case-insensitively identical to trimmedOld
        if (!string.Equals(trimmedOld, trimmedNew, StringComparison.OrdinalIgnoreCase))
        {
            // This check is skipped when the names differ only in case, for example "prod" to
            // "Prod", because the NOCASE lookup would find the tag being renamed and report a
            // false conflict.
            await using var checkNewCmd = new SqliteCommand("SELECT 1 FROM tag_catalog WHERE name = $newName COLLATE NOCASE LIMIT 1;", connection, transaction);
            checkNewCmd.Parameters.AddWithValue("$newName", trimmedNew);
            var exists = await checkNewCmd.ExecuteScalarAsync(cancellationToken);
            if (exists != null)
            {
                return Result<bool>.Failure(Error.Conflict("Tag.AlreadyExists", $"Tag '{trimmedNew}' already exists."));
            }
        }

        var now = _timeProvider.GetUtcNow().ToString("O");

        // 3. Update tag_catalog
        await using (var updateCmd = new SqliteCommand("UPDATE tag_catalog SET name = $newName, updated_at = $now WHERE name = $oldName COLLATE NOCASE;", connection, transaction))
        {
            // Only name and updated_at change; the row's color and created_at stay as stored.
            updateCmd.Parameters.AddWithValue("$newName", trimmedNew);
            updateCmd.Parameters.AddWithValue("$now", now);
            updateCmd.Parameters.AddWithValue("$oldName", trimmedOld);
            await updateCmd.ExecuteNonQueryAsync(cancellationToken);
        }

        // 4. Propagate to license_servers
        var serversToUpdate = new List<(string Id, string TagsJson)>();
        // Every server with non-empty tag JSON is scanned, because the tag name sits inside the
        // JSON and is not matched in SQL. Changes are gathered in a list and written only after
        // this reader is disposed, so no row is rewritten while it is being enumerated.
        await using (var selectServersCmd = new SqliteCommand("SELECT id, tags_json FROM license_servers WHERE tags_json IS NOT NULL AND tags_json != '';", connection, transaction))
        {
            await using var reader = await selectServersCmd.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                var serverId = reader.GetString(0);
                var json = reader.GetString(1);

                var tags = ParseTagsJson(json);
                bool changed = false;
                for (var i = 0; i < tags.Count; i++)
                {
                    if (string.Equals(tags[i].Name, trimmedOld, StringComparison.OrdinalIgnoreCase))
                    {
                        // The with-expression copies the record and changes only Name, so the
                        // server's own color for the tag is kept. A server that lists the tag
                        // twice gets both entries renamed.
                        tags[i] = tags[i] with { Name = trimmedNew };
                        changed = true;
                    }
                }

                if (changed)
                {
                    // Rewriting normalizes the whole array: names trimmed, colors lowercased,
                    // property names in PascalCase, and nameless entries dropped because
                    // ParseTagsJson skipped them.
                    serversToUpdate.Add((serverId, SerializeTags(tags)));
                }
            }
        }

        foreach (var (serverId, tagsJson) in serversToUpdate)
        {
            await using var updateServerCmd = new SqliteCommand("UPDATE license_servers SET tags_json = $tagsJson WHERE id = $id;", connection, transaction);
            updateServerCmd.Parameters.AddWithValue("$tagsJson", tagsJson);
            updateServerCmd.Parameters.AddWithValue("$id", serverId);
            await updateServerCmd.ExecuteNonQueryAsync(cancellationToken);
        }

        // Commits the catalog and server changes together. An exception thrown earlier leaves both
        // untouched once the transaction is disposed.
        transaction.Commit();
        return Result<bool>.Success(true);
    }

    /// <summary>
    /// Sets a tag's color in the catalog and in every embedded copy. The color is trimmed and
    /// lowercased first, so " #FF8800 " becomes "#ff8800", the same form ParseTagsJson gives
    /// embedded colors.
    /// </summary>
    public async Task<Result<bool>> UpdateColorAsync(string name, string color, CancellationToken cancellationToken = default)
    {
        var trimmedName = name.Trim();
        var trimmedColor = color.Trim().ToLowerInvariant();

        await using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        await using var transaction = connection.BeginTransaction(IsolationLevel.Serializable);

        // 1. Check if tag exists
        await using (var checkCmd = new SqliteCommand("SELECT 1 FROM tag_catalog WHERE name = $name COLLATE NOCASE LIMIT 1;", connection, transaction))
        {
            checkCmd.Parameters.AddWithValue("$name", trimmedName);
            var exists = await checkCmd.ExecuteScalarAsync(cancellationToken);
            if (exists == null)
            {
                return Result<bool>.Failure(Error.NotFound("Tag.NotFound", $"Tag '{trimmedName}' was not found."));
            }
        }

        var now = _timeProvider.GetUtcNow().ToString("O");

        // 2. Update tag_catalog
        await using (var updateCmd = new SqliteCommand("UPDATE tag_catalog SET color = $color, updated_at = $now WHERE name = $name COLLATE NOCASE;", connection, transaction))
        {
            updateCmd.Parameters.AddWithValue("$color", trimmedColor);
            updateCmd.Parameters.AddWithValue("$now", now);
            updateCmd.Parameters.AddWithValue("$name", trimmedName);
            await updateCmd.ExecuteNonQueryAsync(cancellationToken);
        }

        // 3. Propagate to license_servers if there are any embedded copies
        var serversToUpdate = new List<(string Id, string TagsJson)>();
        // Same scan-then-write pattern as RenameAsync. A server whose entry already has the new
        // color is still rewritten, because any name match counts as a change.
        await using (var selectServersCmd = new SqliteCommand("SELECT id, tags_json FROM license_servers WHERE tags_json IS NOT NULL AND tags_json != '';", connection, transaction))
        {
            await using var reader = await selectServersCmd.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                var serverId = reader.GetString(0);
                var json = reader.GetString(1);

                var tags = ParseTagsJson(json);
                bool changed = false;
                for (var i = 0; i < tags.Count; i++)
                {
                    if (string.Equals(tags[i].Name, trimmedName, StringComparison.OrdinalIgnoreCase))
                    {
                        tags[i] = tags[i] with { Color = trimmedColor };
                        changed = true;
                    }
                }

                if (changed)
                {
                    serversToUpdate.Add((serverId, SerializeTags(tags)));
                }
            }
        }

        foreach (var (serverId, tagsJson) in serversToUpdate)
        {
            await using var updateServerCmd = new SqliteCommand("UPDATE license_servers SET tags_json = $tagsJson WHERE id = $id;", connection, transaction);
            updateServerCmd.Parameters.AddWithValue("$tagsJson", tagsJson);
            updateServerCmd.Parameters.AddWithValue("$id", serverId);
            await updateServerCmd.ExecuteNonQueryAsync(cancellationToken);
        }

        transaction.Commit();
        return Result<bool>.Success(true);
    }

    /// <summary>
    /// Removes a tag from the catalog and from every server's tag list in one transaction. Fails
    /// with NotFound when no catalog row matches the trimmed name, ignoring case.
    /// </summary>
    public async Task<Result<bool>> DeleteAsync(string name, CancellationToken cancellationToken = default)
    {
        var trimmedName = name.Trim();

        await using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        await using var transaction = connection.BeginTransaction(IsolationLevel.Serializable);

        // 1. Check if tag exists
        await using (var checkCmd = new SqliteCommand("SELECT 1 FROM tag_catalog WHERE name = $name COLLATE NOCASE LIMIT 1;", connection, transaction))
        {
            checkCmd.Parameters.AddWithValue("$name", trimmedName);
            var exists = await checkCmd.ExecuteScalarAsync(cancellationToken);
            if (exists == null)
            {
                return Result<bool>.Failure(Error.NotFound("Tag.NotFound", $"Tag '{trimmedName}' was not found."));
            }
        }

        // 2. Delete from tag_catalog
        await using (var deleteCmd = new SqliteCommand("DELETE FROM tag_catalog WHERE name = $name COLLATE NOCASE;", connection, transaction))
        {
            deleteCmd.Parameters.AddWithValue("$name", trimmedName);
            await deleteCmd.ExecuteNonQueryAsync(cancellationToken);
        }

        // 3. Propagate to license_servers
        var serversToUpdate = new List<(string Id, string? TagsJson)>();
        await using (var selectServersCmd = new SqliteCommand("SELECT id, tags_json FROM license_servers WHERE tags_json IS NOT NULL AND tags_json != '';", connection, transaction))
        {
            await using var reader = await selectServersCmd.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                var serverId = reader.GetString(0);
                var json = reader.GetString(1);

                var tags = ParseTagsJson(json);
                var originalCount = tags.Count;
                // RemoveAll drops every case-insensitive match, so a server listing both "Prod"
                // and "prod" loses both entries. Comparing the counts shows whether anything was
                // removed.
                tags.RemoveAll(t => string.Equals(t.Name, trimmedName, StringComparison.OrdinalIgnoreCase));

                if (tags.Count != originalCount)
                {
                    // A server left with no tags gets null rather than "[]". The null is sent as
                    // DBNull, so tags_json becomes SQL NULL and later scans that skip NULL pass
                    // over that server.
                    serversToUpdate.Add((serverId, tags.Count > 0 ? SerializeTags(tags) : null));
                }
            }
        }

        foreach (var (serverId, tagsJson) in serversToUpdate)
        {
            await using var updateServerCmd = new SqliteCommand("UPDATE license_servers SET tags_json = $tagsJson WHERE id = $id;", connection, transaction);
            updateServerCmd.Parameters.AddWithValue("$tagsJson", (object?)tagsJson ?? DBNull.Value);
            updateServerCmd.Parameters.AddWithValue("$id", serverId);
            await updateServerCmd.ExecuteNonQueryAsync(cancellationToken);
        }

        transaction.Commit();
        return Result<bool>.Success(true);
    }

    /// <summary>
    /// Counts embedded tag entries per name across all servers, ignoring case. Servers with
    /// ["Prod"] and ["prod","dev"] give Prod=2 and dev=1, and each key keeps the casing seen first.
    /// A name listed twice on one server counts twice, and catalog tags used nowhere are absent
    /// rather than zero.
    /// </summary>
    public async Task<Dictionary<string, int>> GetUsageCountsAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        const string sql = "SELECT tags_json FROM license_servers WHERE tags_json IS NOT NULL AND tags_json != '';";
        await using var command = new SqliteCommand(sql, connection);
        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        while (await reader.ReadAsync(cancellationToken))
        {
            var json = reader.GetString(0);
            var tags = ParseTagsJson(json);
            foreach (var tag in tags)
            {
                counts[tag.Name] = counts.GetValueOrDefault(tag.Name, 0) + 1;
            }
        }

        return counts;
    }

    /// <summary>
    /// Reads a tag JSON array leniently. It accepts camelCase or PascalCase property names and
    /// skips entries whose name is missing or blank. It trims names and lowercases colors, using
    /// ServerTag.DefaultColor when the color is absent or null. A root that is not an array yields
    /// an empty list.
    /// </summary>
    private static List<TagDto> ParseTagsJson(string json)
    {
        var list = new List<TagDto>();
        if (string.IsNullOrWhiteSpace(json)) return list;

        // Any exception is swallowed, including one from invalid JSON, a non-object element or a
        // non-string value. An unparseable document returns an empty list, while a failure partway
        // through the array returns the entries read so far.
        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind == JsonValueKind.Array)
            {
                foreach (var element in doc.RootElement.EnumerateArray())
                {
                    string? name = null;
                    // When an element has both "name" and "Name", the camelCase one is used
                    // because it is tried first.
                    if (element.TryGetProperty("name", out var nameElement) || element.TryGetProperty("Name", out nameElement))
                    {
                        name = nameElement.GetString();
                    }

                    string? color = null;
                    if (element.TryGetProperty("color", out var colorElement) || element.TryGetProperty("Color", out colorElement))
                    {
                        color = colorElement.GetString();
                    }

                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        list.Add(new TagDto(name.Trim(), color?.Trim().ToLowerInvariant() ?? ServerTag.DefaultColor));
                    }
                }
            }
        }
        catch
        {
        }

        return list;
    }

    /// <summary>
    /// Writes the list as a JSON array of objects with "Name" and "Color", in list order, which
    /// ParseTagsJson reads back. An empty list gives "[]", but DeleteAsync stores null instead in
    /// that case.
    /// </summary>
    private static string SerializeTags(List<TagDto> tags)
    {
        using var stream = new MemoryStream();
        using var writer = new Utf8JsonWriter(stream);

        writer.WriteStartArray();
        foreach (var tag in tags)
        {
            writer.WriteStartObject();
            writer.WriteString("Name", tag.Name);
            writer.WriteString("Color", tag.Color);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        // Flush pushes buffered output into the stream before ToArray reads it. Without it the
        // returned text could be empty or cut short.
        writer.Flush();

        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }

    /// <summary>
    /// Working copy of one embedded tag. Because it is a record, rename and recolor can each change
    /// a single field with a with-expression.
    /// </summary>
    private sealed record TagDto(string Name, string Color);
}

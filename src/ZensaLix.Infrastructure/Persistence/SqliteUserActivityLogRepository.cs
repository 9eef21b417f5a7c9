/*
 * Persists and reads user activity entries in one SQLite table, each method opening and disposing
 * its own connection so calls share no state beyond the connection string. AddAsync flattens an
 * entry into text and integer columns, and GetPagedAsync rebuilds entries from those columns
 * through UserActivityLog.Restore. GetTotalCountAsync uses the same optional action filter as
 * GetPagedAsync, so together they let a caller compute page counts. PruneOlderThanAsync deletes by
 * comparing stored timestamps against a cutoff written in the same round-trip text form.
 */
using System.Globalization;
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Enums;
using ZensaLix.Domain.Repositories;
using Microsoft.Data.Sqlite;

namespace ZensaLix.Infrastructure.Persistence;

/// <summary>
/// SQLite-backed <see cref="IUserActivityLogRepository"/>: stores the
/// "who-did-what-when" activity timeline, append-only plus a retention prune.
/// Uses short-lived connections, parameterized Microsoft.Data.Sqlite commands
/// and ISO-8601 timestamps in the user_activity_logs table.
/// </summary>
public sealed class SqliteUserActivityLogRepository : IUserActivityLogRepository
{
    private readonly string _connectionString;

    public SqliteUserActivityLogRepository(string connectionString)
    {
        _connectionString = connectionString;
    }

    /// <summary>
    /// Stores the Guid in "D" form, the action as its enum integer, the flag as 1 or 0, and the
    /// timestamp in round-trip "O" form with its own offset. Success(true) is returned once the
    /// insert runs; SQLite errors are thrown rather than returned as a failed Result.
    /// </summary>
    public async Task<Result<bool>> AddAsync(UserActivityLog logEntry, CancellationToken cancellationToken = default)
    {
        using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = new SqliteCommand(
            """
            INSERT INTO user_activity_logs (
                id, timestamp, action_type, description, operator, target, succeeded, details_json
            ) VALUES (
                $id, $ts, $action, $desc, $op, $target, $succeeded, $details
            );
            """,
            connection);
        command.Parameters.AddWithValue("$id", logEntry.Id.ToString("D"));
        command.Parameters.AddWithValue("$ts", logEntry.Timestamp.ToString("O"));
        command.Parameters.AddWithValue("$action", (int)logEntry.Action);
        command.Parameters.AddWithValue("$desc", logEntry.Description);
        command.Parameters.AddWithValue("$op", logEntry.Operator);
        // The cast to object? lets ?? choose between a string and DBNull.Value, which share no
        // other common type, so a null Target is stored as SQL NULL.
        command.Parameters.AddWithValue("$target", (object?)logEntry.Target ?? DBNull.Value);
        command.Parameters.AddWithValue("$succeeded", logEntry.Succeeded ? 1 : 0);
        command.Parameters.AddWithValue("$details", (object?)logEntry.DetailsJson ?? DBNull.Value);

        await command.ExecuteNonQueryAsync(cancellationToken);
        return Result<bool>.Success(true);
    }

    public async Task<IReadOnlyList<UserActivityLog>> GetPagedAsync(
        int pageNumber,
        int pageSize,
        ActivityActionKind? actionFilter = null,
        CancellationToken cancellationToken = default)
    {
        // Out-of-range paging input is corrected rather than rejected: page 0 or below becomes 1,
        // and a size of 0 or below becomes 50.
        if (pageNumber < 1)
        {
            pageNumber = 1;
        }

        if (pageSize < 1)
        {
            pageSize = 50;
        }

        using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        // Two complete SQL texts are kept so the $action parameter is bound only when a filter
        // exists; newest entries come first.
        var sql = actionFilter.HasValue
            ? """
              SELECT id, timestamp, action_type, description, operator, target, succeeded, details_json
              FROM user_activity_logs
              WHERE action_type = $action
              ORDER BY timestamp DESC
              LIMIT $limit OFFSET $offset;
              """
            : """
              SELECT id, timestamp, action_type, description, operator, target, succeeded, details_json
              FROM user_activity_logs
              ORDER BY timestamp DESC
              LIMIT $limit OFFSET $offset;
              """;

        using var command = new SqliteCommand(sql, connection);
        if (actionFilter.HasValue)
        {
            command.Parameters.AddWithValue("$action", (int)actionFilter.Value);
        }

        // Example: page 3 with size 20 gives offset 40, returning rows 41 to 60 of the
        // newest-first order.
        var offset = (pageNumber - 1) * pageSize;
        command.Parameters.AddWithValue("$limit", pageSize);
        command.Parameters.AddWithValue("$offset", offset);

        using var reader = await command.ExecuteReaderAsync(cancellationToken);

        var entries = new List<UserActivityLog>();
        while (await reader.ReadAsync(cancellationToken))
        {
            var id = Guid.Parse(reader.GetString(0));
            // Parses the stored "O" text back with its original offset, independent of the current
            // culture.
            var timestamp = DateTimeOffset.Parse(reader.GetString(1), CultureInfo.InvariantCulture);
            var action = (ActivityActionKind)reader.GetInt32(2);
            var description = reader.GetString(3);
            var op = reader.GetString(4);
            var target = reader.IsDBNull(5) ? null : reader.GetString(5);
            // Only a stored 1 reads as true; any other integer reads as false.
            var succeeded = reader.GetInt32(6) == 1;
            var detailsJson = reader.IsDBNull(7) ? null : reader.GetString(7);

            // Restore takes succeeded before target, which differs from the column order of the
            // SELECT.
            entries.Add(UserActivityLog.Restore(id, timestamp, action, description, op, succeeded, target, detailsJson));
        }

        return entries;
    }

    /// <summary>
    /// Applies the same optional action filter as GetPagedAsync, so the count matches the rows that
    /// paging walks through.
    /// </summary>
    public async Task<int> GetTotalCountAsync(ActivityActionKind? actionFilter = null, CancellationToken cancellationToken = default)
    {
        using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        var sql = actionFilter.HasValue
            ? "SELECT COUNT(*) FROM user_activity_logs WHERE action_type = $action;"
            : "SELECT COUNT(*) FROM user_activity_logs;";

        using var command = new SqliteCommand(sql, connection);
        if (actionFilter.HasValue)
        {
            command.Parameters.AddWithValue("$action", (int)actionFilter.Value);
        }

        var result = await command.ExecuteScalarAsync(cancellationToken);
        // SQLite returns COUNT(*) as a 64-bit integer, and Convert narrows it to int.
        return Convert.ToInt32(result);
    }

    public async Task<Result<int>> PruneOlderThanAsync(DateTimeOffset cutoffDate, CancellationToken cancellationToken = default)
    {
        using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = new SqliteCommand(
            """
            DELETE FROM user_activity_logs WHERE timestamp < $cutoff;
            """,
            connection);
        // The cutoff is shifted to UTC before formatting, so an input at +02:00 becomes a +00:00
        // string two hours earlier on the clock; the < test then compares that text with the
        // stored timestamp text.
        command.Parameters.AddWithValue("$cutoff", cutoffDate.ToUniversalTime().ToString("O"));

        var deletedRows = await command.ExecuteNonQueryAsync(cancellationToken);
        // Reports how many rows were removed, which is 0 when no entry is older than the cutoff.
        return Result<int>.Success(deletedRows);
    }
}

/*
 * Keeps a per-day count of successful ad-hoc monitor runs in ad_hoc_daily_usage, with one row per
 * calendar day keyed by its text date. Reads and increments each open their own short-lived
 * connection. Increments are also serialized through one semaphore held by the instance, while
 * reads run without it. Both methods build the key with the same formatter, so a day written by
 * one is found by the other.
 */
using System.Globalization;
using Microsoft.Data.Sqlite;
using ZensaLix.Domain.Repositories;

namespace ZensaLix.Infrastructure.Persistence;

/// <summary>
/// Infrastructure SQLite implementation of the Ad-Hoc Monitor usage repository.
/// </summary>
public sealed class SqliteAdHocUsageRepository : IAdHocUsageRepository
{
    /// <summary>
    /// One-slot lock shared by every increment on this instance; it does not cover other instances
    /// or processes.
    /// </summary>
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private readonly string _connectionString;

    public SqliteAdHocUsageRepository(string connectionString)
    {
        _connectionString = connectionString;
    }

    /// <inheritdoc />
    public async Task<int> GetSuccessCountAsync(DateOnly day, CancellationToken cancellationToken = default)
    {
        using SqliteConnection connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        const string query = "SELECT success_count FROM ad_hoc_daily_usage WHERE date_id = $day;";
        using SqliteCommand command = new SqliteCommand(query, connection);
        command.Parameters.AddWithValue("$day", FormatDay(day));

        object? result = await command.ExecuteScalarAsync(cancellationToken);
        // A day with no row yet counts as zero.
        if (result is null or DBNull)
        {
            return 0;
        }

        return Convert.ToInt32(result, CultureInfo.InvariantCulture);
    }

    /// <inheritdoc />
    public async Task<int> IncrementSuccessCountAsync(DateOnly day, CancellationToken cancellationToken = default)
    {
        // The wait happens before the try, so a wait cancelled here throws without releasing a
        // slot it never took.
        await _writeLock.WaitAsync(cancellationToken);
        try
        {
            using SqliteConnection connection = new SqliteConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            // Atomic UPSERT increment and retrieve operation
            const string query = @"
INSERT INTO ad_hoc_daily_usage (date_id, success_count) VALUES ($day, 1)
ON CONFLICT(date_id) DO UPDATE SET success_count = success_count + 1
RETURNING success_count;";

            using SqliteCommand command = new SqliteCommand(query, connection);
            command.Parameters.AddWithValue("$day", FormatDay(day));

            // The first success of a day inserts 1 and each later one adds 1; RETURNING hands back
            // the new total, so the third call that day returns 3.
            object? result = await command.ExecuteScalarAsync(cancellationToken);
            return Convert.ToInt32(result, CultureInfo.InvariantCulture);
        }
        finally
        {
            _writeLock.Release();
        }
    }

    private static string FormatDay(DateOnly day)
    {
        // Invariant culture keeps the zero-padded year-month-day key the same whatever the thread
        // culture.
        return day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}

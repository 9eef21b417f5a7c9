/*
 * Prepares the SQLite database for use in a fixed order on one connection. It creates the folder
 * of a file-based database, turns on write-ahead logging with a busy timeout, creates the tables
 * and indexes, then adds any license_servers columns that an older table lacks. It then seeds
 * tag_catalog, first with the curated suggestions from TagColorCalculator and then with every tag
 * named inside license_servers.tags_json. Each statement is written to be re-runnable (IF NOT
 * EXISTS, column checks, INSERT OR IGNORE), so running it on an initialized database leaves
 * existing rows as they are.
 */
using System.Text.Json;
using Microsoft.Data.Sqlite;
using ZensaLix.Domain.Services;

namespace ZensaLix.Infrastructure.Persistence;

/// <summary>
/// SQLite database initializer which orchestrates schema creation, WAL settings, and database directory verification.
/// </summary>
public sealed class SqliteDatabaseInitializer : IDatabaseInitializer
{
    private readonly string _connectionString;

    public SqliteDatabaseInitializer(string connectionString)
    {
        _connectionString = connectionString;
    }

    /// <summary>
    /// Standard schema definition SQL script.
    /// </summary>
    public const string SchemaSql = @"CREATE TABLE IF NOT EXISTS license_servers (
    id TEXT PRIMARY KEY,
    port INTEGER NOT NULL,
    host TEXT NOT NULL COLLATE NOCASE,
    display_name TEXT NOT NULL,
    scope TEXT NULL,
    vendor INTEGER NOT NULL,
    custom_timeout_seconds INTEGER NULL,
    last_status INTEGER NOT NULL DEFAULT 0,
    last_checked_at TEXT NULL,
    is_favorite INTEGER NOT NULL DEFAULT 0,
    software_vendors_json TEXT NULL,
    tags_json TEXT NULL,
    aliases_json TEXT NULL,
    created_at TEXT NOT NULL,
    updated_at TEXT NOT NULL
);

CREATE UNIQUE INDEX IF NOT EXISTS uq_servers_target ON license_servers(port, host COLLATE NOCASE);
CREATE INDEX IF NOT EXISTS idx_servers_scope ON license_servers(scope);

CREATE TABLE IF NOT EXISTS user_activity_logs (
    id TEXT PRIMARY KEY,
    timestamp TEXT NOT NULL,
    action_type INTEGER NOT NULL,
    description TEXT NOT NULL,
    operator TEXT NOT NULL,
    target TEXT NULL,
    succeeded INTEGER NOT NULL,
    details_json TEXT NULL
);

CREATE INDEX IF NOT EXISTS idx_activity_timestamp ON user_activity_logs(timestamp DESC);
CREATE INDEX IF NOT EXISTS idx_activity_action ON user_activity_logs(action_type);

CREATE TABLE IF NOT EXISTS ad_hoc_daily_usage (
    date_id TEXT PRIMARY KEY,
    success_count INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS tag_catalog (
    name TEXT PRIMARY KEY COLLATE NOCASE,
    color TEXT NOT NULL,
    created_at TEXT NOT NULL,
    updated_at TEXT NOT NULL
);";

    /// <summary>
    /// The usage repository's queries depend on ad_hoc_daily_usage, which is created here.
    /// </summary>
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        // 1. Ensure the target folder exists
        SqliteConnectionStringBuilder connectionBuilder = new SqliteConnectionStringBuilder(_connectionString);
        // Skipped for an empty data source, the in-memory database and file: URIs, none of which
        // is a plain path; a relative path is resolved against the current directory before its
        // folder is taken.
        if (!string.IsNullOrEmpty(connectionBuilder.DataSource) &&
            !connectionBuilder.DataSource.Equals(":memory:", StringComparison.OrdinalIgnoreCase) &&
            !connectionBuilder.DataSource.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
        {
            string? dbDir = Path.GetDirectoryName(Path.GetFullPath(connectionBuilder.DataSource));
            if (!string.IsNullOrEmpty(dbDir) && !Directory.Exists(dbDir))
            {
                Directory.CreateDirectory(dbDir);
            }
        }

        using SqliteConnection connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        // 2. Apply database PRAGMA configurations (WAL journaling mode and 3s busy timeout)
        using SqliteCommand walCommand = connection.CreateCommand();
        // WAL mode is stored in the database file and persists for later connections, while
        // busy_timeout makes this connection wait up to 3000 ms on a locked database instead of
        // failing at once.
        walCommand.CommandText = "PRAGMA journal_mode = WAL; PRAGMA busy_timeout = 3000;";
        await walCommand.ExecuteNonQueryAsync(cancellationToken);

        // 3. Create standard database schema
        using SqliteCommand createCommand = connection.CreateCommand();
        createCommand.CommandText = SchemaSql;
        // CREATE ... IF NOT EXISTS leaves an existing table unchanged even when it lacks columns
        // the script now lists, which is why the column checks below are needed.
        await createCommand.ExecuteNonQueryAsync(cancellationToken);

        // 4. Handle dynamic migration for new columns and data fix for existing data
        using SqliteCommand checkCommand = connection.CreateCommand();
        // Each result row describes one column, with its name at ordinal 1. On a table just
        // created from SchemaSql all four flags end up true and no ALTER runs.
        checkCommand.CommandText = "PRAGMA table_info(license_servers);";
        bool hasIsFavorite = false;
        bool hasSoftwareVendors = false;
        bool hasAliases = false;
        bool hasTags = false;
        using (SqliteDataReader reader = await checkCommand.ExecuteReaderAsync(cancellationToken))
        {
            while (await reader.ReadAsync(cancellationToken))
            {
                string columnName = reader.GetString(1);
                if (string.Equals(columnName, "is_favorite", StringComparison.OrdinalIgnoreCase))
                {
                    hasIsFavorite = true;
                }
                else if (string.Equals(columnName, "software_vendors_json", StringComparison.OrdinalIgnoreCase))
                {
                    hasSoftwareVendors = true;
                }
                else if (string.Equals(columnName, "aliases_json", StringComparison.OrdinalIgnoreCase))
                {
                    hasAliases = true;
                }
                else if (string.Equals(columnName, "tags_json", StringComparison.OrdinalIgnoreCase))
                {
                    hasTags = true;
                }
            }
        }

        if (!hasIsFavorite)
        {
            using SqliteCommand alterCommand = connection.CreateCommand();
            // SQLite requires a non-null default when adding a NOT NULL column, so existing rows
            // get 0 here.
            alterCommand.CommandText = "ALTER TABLE license_servers ADD COLUMN is_favorite INTEGER NOT NULL DEFAULT 0;";
            await alterCommand.ExecuteNonQueryAsync(cancellationToken);
        }

        if (!hasSoftwareVendors)
        {
            using SqliteCommand alterCommand = connection.CreateCommand();
            alterCommand.CommandText = "ALTER TABLE license_servers ADD COLUMN software_vendors_json TEXT NULL;";
            await alterCommand.ExecuteNonQueryAsync(cancellationToken);
        }

        if (!hasTags)
        {
            using SqliteCommand alterCommand = connection.CreateCommand();
            alterCommand.CommandText = "ALTER TABLE license_servers ADD COLUMN tags_json TEXT NULL;";
            await alterCommand.ExecuteNonQueryAsync(cancellationToken);
        }

        if (!hasAliases)
        {
            using SqliteCommand alterCommand = connection.CreateCommand();
            alterCommand.CommandText = "ALTER TABLE license_servers ADD COLUMN aliases_json TEXT NULL;";
            await alterCommand.ExecuteNonQueryAsync(cancellationToken);
        }

        // One round-trip ISO 8601 timestamp is shared by every row seeded in this run.
        string now = DateTimeOffset.UtcNow.ToString("O");
        foreach (KeyValuePair<string, string> entry in TagColorCalculator.GetCuratedSuggestions())
        {
            (string name, string color) = entry;
            using SqliteCommand cmd = connection.CreateCommand();
            // INSERT OR IGNORE keeps an existing entry's color and timestamps, and because name
            // uses NOCASE, a suggestion that differs from a stored tag only in letter case is
            // ignored too.
            cmd.CommandText = "INSERT OR IGNORE INTO tag_catalog (name, color, created_at, updated_at) VALUES ($name, $color, $created_at, $updated_at);";
            cmd.Parameters.AddWithValue("$name", name);
            cmd.Parameters.AddWithValue("$color", color);
            cmd.Parameters.AddWithValue("$created_at", now);
            cmd.Parameters.AddWithValue("$updated_at", now);
            await cmd.ExecuteNonQueryAsync(cancellationToken);
        }

        using SqliteCommand selectTagsCmd = connection.CreateCommand();
        // Collects tags already attached to servers so each one also appears in the catalog; NULL
        // and empty strings are filtered in SQL, and whitespace-only ones by the check below.
        selectTagsCmd.CommandText = "SELECT tags_json FROM license_servers WHERE tags_json IS NOT NULL AND tags_json != '';";
        using (SqliteDataReader reader = await selectTagsCmd.ExecuteReaderAsync(cancellationToken))
        {
            while (await reader.ReadAsync(cancellationToken))
            {
                string json = reader.GetString(0);
                if (!string.IsNullOrWhiteSpace(json))
                {
                    try
                    {
                        using JsonDocument doc = JsonDocument.Parse(json);
                        // Only a JSON array root is read; any other root kind is passed over
                        // without error.
                        if (doc.RootElement.ValueKind == JsonValueKind.Array)
                        {
                            foreach (JsonElement el in doc.RootElement.EnumerateArray())
                            {
                                // An element that is not an object, or a name or color that is not
                                // a string, throws here; the catch below then skips the remaining
                                // tags of that row while other rows still proceed.
                                string? name = el.TryGetProperty("name", out JsonElement n) ? n.GetString() : null;
                                string? color = el.TryGetProperty("color", out JsonElement c) ? c.GetString() : null;
                                if (!string.IsNullOrWhiteSpace(name))
                                {
                                    // A missing or blank color falls back to a color computed from
                                    // the name, so {"name":" build ","color":""} is stored as
                                    // build with the computed color.
                                    string finalColor = !string.IsNullOrWhiteSpace(color) ? color! : TagColorCalculator.ComputeDeterministicColor(name);
                                    using SqliteCommand cmd = connection.CreateCommand();
                                    cmd.CommandText = "INSERT OR IGNORE INTO tag_catalog (name, color, created_at, updated_at) VALUES ($name, $color, $created_at, $updated_at);";
                                    // Trimmed before insert, so " build " and "build" land on the
                                    // same catalog key.
                                    cmd.Parameters.AddWithValue("$name", name!.Trim());
                                    cmd.Parameters.AddWithValue("$color", finalColor);
                                    cmd.Parameters.AddWithValue("$created_at", now);
                                    cmd.Parameters.AddWithValue("$updated_at", now);
                                    await cmd.ExecuteNonQueryAsync(cancellationToken);
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Ignore malformed json rows
                    }
                }
            }
        }
    }
}

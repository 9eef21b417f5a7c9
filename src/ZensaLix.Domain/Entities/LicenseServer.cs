using ZensaLix.Domain.Common;
using ZensaLix.Domain.Enums;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Domain.Entities;

/// <summary>
/// Represents a monitored license server configuration.
/// Acts as the aggregate root for server management.
/// </summary>
public sealed class LicenseServer
{
    /// <summary>
    /// Unique identifier for the server configuration.
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    /// User-friendly nickname of the server (e.g., "Seoul_Main_License_Server").
    /// </summary>
    public string DisplayName { get; private set; } = string.Empty;

    /// <summary>
    /// Network connection/querying address. Mutable for host/port updates from UI.
    /// </summary>
    public ServerTarget Target { get; private set; }

    /// <summary>
    /// Assigned tags/labels for grouping and filtering (e.g., SW, MATLAB, FLM).
    /// </summary>
    public IReadOnlyList<ServerTag> Tags { get; private set; } = Array.Empty<ServerTag>();

    /// <summary>
    /// Alternative network identifiers (Hostname, IP, CNAME, FQDN) that should not be treated as duplicates.
    /// </summary>
    public IReadOnlyList<string> Aliases { get; private set; } = Array.Empty<string>();

    /// <summary>
    /// Maximum number of tags a single license server can be assigned.
    /// </summary>
    public const int MaxTagsLimit = 10;

    /// <summary>
    /// Maximum number of network alias names can be registered per license server.
    /// </summary>
    public const int MaxAliasesLimit = 3;

    /// <summary>
    /// Vendor-specific scope/segment/network context.
    /// </summary>
    public string? Scope { get; private set; }

    /// <summary>
    /// Target niche vendor targeting (FlexNet, DSLS, RLM).
    /// </summary>
    public LicenseVendor Vendor { get; init; } = LicenseVendor.FlexNet;

    /// <summary>
    /// Last recorded health status checked via persistent connections.
    /// </summary>
    public ServerHealthStatus Status { get; private set; } = ServerHealthStatus.Unknown;

    /// <summary>
    /// Timestamp of the most recent health check exchange.
    /// </summary>
    public DateTimeOffset? LastCheckedAt { get; private set; }

    /// <summary>
    /// Custom network timeout override for this specific server.
    /// </summary>
    public TimeSpan? CustomTimeout { get; private set; }

    /// <summary>
    /// User-starred favorite flag allowing for bookmarking frequently accessed servers.
    /// </summary>
    public bool IsFavorite { get; private set; }

    /// <summary>
    /// Timestamp of when this server was registered in the monitor.
    /// </summary>
    public DateTimeOffset CreatedAtUtc { get; init; }

    /// <summary>
    /// Private parameterless constructor used by the factory methods.
    /// </summary>
    private LicenseServer()
    {
    }

    /// <summary>
    /// Factory method to instantiate a new LicenseServer definition.
    /// </summary>
    public static Result<LicenseServer> Create(
        Guid id,
        ServerTarget target,
        string displayName,
        LicenseVendor vendor = LicenseVendor.FlexNet,
        string? scope = null,
        TimeSpan? customTimeout = null,
        DateTimeOffset? createdAtUtc = null,
        IEnumerable<string>? aliases = null,
        IEnumerable<ServerTag>? tags = null)
    {
        // Checks run in order and only the first failing rule is returned.
        if (id == Guid.Empty)
        {
            return Result<LicenseServer>.Failure(Error.Failure("LicenseServer.EmptyId", "Server unique identifier cannot be Guid.Empty."));
        }

        if (string.IsNullOrWhiteSpace(displayName))
        {
            return Result<LicenseServer>.Failure(Error.Failure("LicenseServer.EmptyDisplayName", "Software display name cannot be empty."));
        }

        if (target.IsEmpty)
        {
            return Result<LicenseServer>.Failure(Error.Failure("LicenseServer.EmptyTarget", "Server target cannot be empty."));
        }

        // Null means no override. Zero and negative spans are rejected because they cannot serve
        // as a timeout.
        if (customTimeout.HasValue && customTimeout.Value <= TimeSpan.Zero)
        {
            return Result<LicenseServer>.Failure(Error.Failure("LicenseServer.InvalidTimeout", "Custom timeout must be greater than zero."));
        }

        // The limit applies after merging. Eleven tags where two differ only in letter case
        // collapse to ten, which is accepted.
        var consolidatedTags = ConsolidateTags(tags);
        if (consolidatedTags.Count > MaxTagsLimit)
        {
            return Result<LicenseServer>.Failure(Error.Failure("LicenseServer.TooManyTags", $"A server cannot have more than {MaxTagsLimit} tags."));
        }

        // Blank entries are dropped, the rest trimmed, lowercased and de-duplicated, and any alias
        // equal to the target host (ignoring case) is removed.
        var parsedAliases = (aliases ?? Enumerable.Empty<string>())
            .Where(a => !string.IsNullOrWhiteSpace(a))
            .Select(a => a.Trim().ToLowerInvariant())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(a => !string.Equals(a, target.Host, StringComparison.OrdinalIgnoreCase))
            .ToList();

        // Counted after filtering, so four supplied aliases pass if one of them is the host itself
        // or a case duplicate.
        if (parsedAliases.Count > MaxAliasesLimit)
        {
            return Result<LicenseServer>.Failure(Error.Failure("LicenseServer.TooManyAliases", $"A server cannot have more than {MaxAliasesLimit} aliases."));
        }

        // A new server has never been checked: status Unknown, no LastCheckedAt, not a favorite.
        // CreatedAtUtc defaults to the current UTC time.
        var server = new LicenseServer
        {
            Id = id,
            Target = target,
            DisplayName = displayName.Trim(),
            Vendor = vendor,
            Scope = string.IsNullOrWhiteSpace(scope) ? null : scope.Trim(),
            CustomTimeout = customTimeout,
            Status = ServerHealthStatus.Unknown,
            LastCheckedAt = null,
            IsFavorite = false,
            CreatedAtUtc = createdAtUtc ?? DateTimeOffset.UtcNow,
            Tags = consolidatedTags,
            Aliases = parsedAliases
        };

        return Result<LicenseServer>.Success(server);
    }

    /// <summary>
    /// Rehydrates from storage without the Create checks. Display name, scope and aliases are kept
    /// as given, only tags are consolidated, and a missing creation time becomes
    /// DateTimeOffset.MinValue rather than now.
    /// </summary>
    public static LicenseServer Restore(
        Guid id,
        ServerTarget target,
        string displayName,
        LicenseVendor vendor,
        ServerHealthStatus status,
        DateTimeOffset? lastCheckedAt,
        string? scope = null,
        TimeSpan? customTimeout = null,
        bool isFavorite = false,
        DateTimeOffset? createdAtUtc = null,
        IEnumerable<string>? aliases = null,
        IEnumerable<ServerTag>? tags = null)
    {
        return new LicenseServer
        {
            Id = id,
            Target = target,
            DisplayName = displayName,
            Vendor = vendor,
            Scope = scope,
            Status = status,
            LastCheckedAt = lastCheckedAt,
            CustomTimeout = customTimeout,
            IsFavorite = isFavorite,
            CreatedAtUtc = createdAtUtc ?? DateTimeOffset.MinValue,
            Tags = ConsolidateTags(tags),
            Aliases = (aliases ?? Enumerable.Empty<string>()).ToList()
        };
    }

    /// <summary>
    /// Tags are keyed by name ignoring case, and a later tag replaces an earlier one with the same
    /// name. A null input yields an empty list.
    /// </summary>
    private static List<ServerTag> ConsolidateTags(IEnumerable<ServerTag>? tags)
    {
        if (tags is null) return new List<ServerTag>();
        var map = new Dictionary<string, ServerTag>(StringComparer.OrdinalIgnoreCase);
        foreach (var tag in tags)
        {
            map[tag.Name] = tag;
        }
        return map.Values.ToList();
    }

    /// <summary>
    /// Toggles the bookmark status.
    /// </summary>
    public void ToggleFavorite()
    {
        IsFavorite = !IsFavorite;
    }

    /// <summary>
    /// Assigns favorite status explicitly.
    /// </summary>
    public void SetFavorite(bool isFavorite)
    {
        IsFavorite = isFavorite;
    }

    /// <summary>
    /// Updates the server-specific custom timeout.
    /// </summary>
    public Result<bool> SetCustomTimeout(TimeSpan? customTimeout)
    {
        // Same rule as Create. Passing null clears the override.
        if (customTimeout.HasValue && customTimeout.Value <= TimeSpan.Zero)
        {
            return Result<bool>.Failure(Error.Failure("LicenseServer.InvalidTimeout", "Custom timeout must be greater than zero."));
        }

        CustomTimeout = customTimeout;
        return Result<bool>.Success(true);
    }

    /// <summary>
    /// Updates health tracking properties with strict chronological monotonicity guards.
    /// Rejects updates with timestamps older than or equal to the current LastCheckedAt.
    /// </summary>
    /// <param name="newStatus">The resolved server health status.</param>
    /// <param name="checkedAt">The timestamp of the exchange.</param>
    public void UpdateHealth(ServerHealthStatus newStatus, DateTimeOffset checkedAt)
    {
        // Updates whose timestamp is equal to or older than LastCheckedAt are silently ignored.
        // With LastCheckedAt 10:00, a result stamped 10:00 is dropped. The first update is always
        // applied.
        if (LastCheckedAt.HasValue && checkedAt <= LastCheckedAt.Value)
        {
            return;
        }

        Status = newStatus;
        LastCheckedAt = checkedAt;
    }

    /// <summary>
    /// Updates the network connection target (e.g., host or port changed in edit modal).
    /// </summary>
    public Result<bool> UpdateTarget(ServerTarget newTarget)
    {
        // An empty target is rejected and the current target is left unchanged.
        if (newTarget.IsEmpty)
        {
            return Result<bool>.Failure(Error.Failure("LicenseServer.InvalidTarget", "New server target cannot be empty."));
        }

        Target = newTarget;
        return Result<bool>.Success(true);
    }
}

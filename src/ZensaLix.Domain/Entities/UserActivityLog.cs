using ZensaLix.Domain.Common;
using ZensaLix.Domain.Enums;

namespace ZensaLix.Domain.Entities;

/// <summary>
/// Represents a user activity audit record (Activity Log).
/// Persists critical operations, configuration events, and license actions for investigation.
/// </summary>
public sealed class UserActivityLog
{
    /// <summary>
    /// Unique identifier.
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    /// Timestamp when the activity occurred in UTC.
    /// </summary>
    public DateTimeOffset Timestamp { get; init; }

    /// <summary>
    /// Enumeration code of the operation.
    /// </summary>
    public ActivityActionKind Action { get; init; }

    /// <summary>
    /// Human-readable, localized description string.
    /// </summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// The user/operator identity performing the action (default "local-user" or assigned profile name).
    /// </summary>
    public string Operator { get; init; } = string.Empty;

    /// <summary>
    /// True if the operation completed successfully, false if it failed or was cancelled.
    /// </summary>
    public bool Succeeded { get; init; }

    /// <summary>
    /// Optional target identifier (e.g., server Guid, server name, or feature name).
    /// </summary>
    public string? Target { get; init; }

    /// <summary>
    /// Optional structured metadata detail object serialized in JSON format.
    /// </summary>
    public string? DetailsJson { get; init; }

    /// <summary>
    /// Private so that instances come only from Create, which validates, or Restore.
    /// </summary>
    private UserActivityLog() { }

    /// <summary>
    /// Factory to safely instantiate an activity record.
    /// Sanitizes string fields and normalizes timestamps to UTC.
    /// </summary>
    public static Result<UserActivityLog> Create(
        ActivityActionKind action,
        string description,
        string @operator,
        bool succeeded = true,
        string? target = null,
        string? detailsJson = null,
        DateTimeOffset? timestamp = null,
        Guid? id = null)
    {
        // Description is the only required field. A missing operator, target or details falls back
        // to a default instead of failing.
        if (string.IsNullOrWhiteSpace(description))
        {
            return Result<UserActivityLog>.Failure(Error.Failure("UserActivityLog.EmptyDescription", "Activity description cannot be empty."));
        }

        // A blank operator is recorded as "local-user".
        var operatorName = string.IsNullOrWhiteSpace(@operator) ? "local-user" : @operator.Trim();
        // Keeps the same instant with a zero offset. For example, 09:00 at +09:00 becomes 00:00 at
        // +00:00.
        var ts = (timestamp ?? DateTimeOffset.UtcNow).ToUniversalTime();

        // A new Guid is generated when no id is given. Blank target or details are stored as null.
        var log = new UserActivityLog
        {
            Id = id ?? Guid.NewGuid(),
            Timestamp = ts,
            Action = action,
            Description = description.Trim(),
            Operator = operatorName,
            Succeeded = succeeded,
            Target = string.IsNullOrWhiteSpace(target) ? null : target.Trim(),
            DetailsJson = string.IsNullOrWhiteSpace(detailsJson) ? null : detailsJson.Trim()
        };

        return Result<UserActivityLog>.Success(log);
    }

    /// <summary>
    /// Rehydrates a persisted activity log entity from storage.
    /// </summary>
    public static UserActivityLog Restore(
        Guid id,
        DateTimeOffset timestamp,
        ActivityActionKind action,
        string description,
        string @operator,
        bool succeeded,
        string? target = null,
        string? detailsJson = null)
    {
        // Strings are kept exactly as stored with no trimming or defaulting. Only the timestamp is
        // normalized to UTC.
        return new UserActivityLog
        {
            Id = id,
            Timestamp = timestamp.ToUniversalTime(),
            Action = action,
            Description = description,
            Operator = @operator,
            Succeeded = succeeded,
            Target = target,
            DetailsJson = detailsJson
        };
    }
}

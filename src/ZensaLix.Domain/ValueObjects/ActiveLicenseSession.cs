/*
 * Describes one checked-out license seat: who holds it, from which workstation, how many tokens it
 * uses and whether it is borrowed. It is an immutable value whose Create factory validates and
 * trims the inputs before returning it inside a Result.
 */
using System;
using ZensaLix.Domain.Common;

namespace ZensaLix.Domain.ValueObjects;

/// <summary>
/// As a record struct with init setters, a default value or a direct object initializer skips the
/// checks in Create, so callers that need validated data must go through the factory.
/// </summary>
public readonly record struct ActiveLicenseSession
{
    public string Username { get; init; }
    public string Workstation { get; init; }
    public string Display { get; init; }
    public string Handle { get; init; }
    public DateTimeOffset CheckedOutAt { get; init; }
    public int TokenCount { get; init; }
    public bool IsBorrowed { get; init; }
    public TimeSpan? BorrowDuration { get; init; }

    public static Result<ActiveLicenseSession> Create(
        string username, 
        string workstation, 
        DateTimeOffset checkedOutAt, 
        int tokenCount = 1, 
        string handle = null,
        string display = null,
        bool isBorrowed = false,
        TimeSpan? borrowDuration = null)
    {
        // Checks run in this order and the first failure is returned, so a blank username with
        // tokenCount 0 reports only EmptyUsername.
        if (string.IsNullOrWhiteSpace(username))
        {
            return Result<ActiveLicenseSession>.Failure(Error.Failure("ActiveSession.EmptyUsername", "Username cannot be empty."));
        }

        if (string.IsNullOrWhiteSpace(workstation))
        {
            return Result<ActiveLicenseSession>.Failure(Error.Failure("ActiveSession.EmptyWorkstation", "Workstation name cannot be empty."));
        }

        if (tokenCount <= 0)
        {
            return Result<ActiveLicenseSession>.Failure(Error.Failure("ActiveSession.InvalidTokenCount", "Token count must be greater than or equal to 1."));
        }

        // A null BorrowDuration is accepted, and zero passes because only values below
        // TimeSpan.Zero are rejected; IsBorrowed is not checked against it.
        if (borrowDuration.HasValue && borrowDuration.Value < TimeSpan.Zero)
        {
            return Result<ActiveLicenseSession>.Failure(Error.Failure("ActiveSession.NegativeBorrowDuration", "Borrow duration cannot be negative."));
        }

        // Username and workstation are stored trimmed, so "  ws01 " becomes "ws01", while a blank
        // handle or display becomes null rather than an empty string.
        var session = new ActiveLicenseSession
        {
            Username = username.Trim(),
            Workstation = workstation.Trim(),
            CheckedOutAt = checkedOutAt,
            TokenCount = tokenCount,
            Handle = string.IsNullOrWhiteSpace(handle) ? null : handle.Trim(),
            Display = string.IsNullOrWhiteSpace(display) ? null : display.Trim(),
            IsBorrowed = isBorrowed,
            BorrowDuration = borrowDuration
        };

        return Result<ActiveLicenseSession>.Success(session);
    }
}

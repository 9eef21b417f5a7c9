using ZensaLix.Domain.Common;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Domain.Entities;

/// <summary>
/// Represents an individual software feature, including its total capacity, currently utilized seats,
/// versions, expiration metadata, and vendor daemons.
/// </summary>
public sealed class LicenseFeature
{
    /// <summary>
    /// The official feature name (e.g., 'MATLAB', 'SolidWorks_Premium').
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// The feature version string (e.g., '2024.1', '2025.0').
    /// </summary>
    public string? Version { get; }

    /// <summary>
    /// The vendor daemon name brokering this feature (e.g., 'MLM', 'sw_d', 'sw_b').
    /// </summary>
    public string? VendorDaemon { get; }

    /// <summary>
    /// Expiration date. Null or DateTimeOffset.MaxValue represent permanent licenses.
    /// </summary>
    public DateTimeOffset? ExpirationDate { get; }

    /// <summary>
    /// True if the reported count is 0, indicating an infinite (uncounted) license limit.
    /// </summary>
    public bool IsUncounted => TotalLicenses == 0;

    /// <summary>
    /// Maximum available concurrent slots. Zero indicates an uncounted seat license (infinite seats).
    /// </summary>
    public int TotalLicenses { get; }

    /// <summary>
    /// Currently active seats matching this feature across all connectors.
    /// </summary>
    public int UsedLicenses { get; }

    /// <summary>
    /// Calculated available seats remaining. Returns int.MaxValue for uncounted licenses.
    /// </summary>
    public int AvailableLicenses => IsUncounted ? int.MaxValue : Math.Max(0, TotalLicenses - UsedLicenses);

    /// <summary>
    /// Usage percentage relative to total capacity.
    /// </summary>
    public double UtilizationPercentage => IsUncounted ? 0.0 : (double)UsedLicenses / TotalLicenses * 100.0;

    /// <summary>
    /// Determines if all seats for a counted license are engaged.
    /// </summary>
    public bool IsExhausted => !IsUncounted && UsedLicenses >= TotalLicenses;

    /// <summary>
    /// Determines if the license pool exceeds a given utilization percentage (default 85%).
    /// </summary>
    public bool IsNearExhaustion(double thresholdPct = 85.0) => !IsUncounted && !IsExhausted && UtilizationPercentage >= thresholdPct;

    /// <summary>
    /// Verifies if the license has passed its calendar expiration date relative to current time.
    /// </summary>
    public bool IsExpired(DateTimeOffset now) => !IsPermanent && ExpirationDate.HasValue && ExpirationDate.Value <= now;

    /// <summary>
    /// Verifies if the license is scheduled to expire within a specified upcoming horizon.
    /// </summary>
    public bool IsExpiringSoon(DateTimeOffset now, int thresholdDays) =>
        !IsPermanent && ExpirationDate.HasValue && !IsExpired(now) && ExpirationDate.Value <= now.AddDays(thresholdDays);

    /// <summary>
    /// Time remaining until expiration relative to current time.
    /// </summary>
    public TimeSpan? TimeUntilExpiration(DateTimeOffset now)
    {
        // The permanent flag wins over any stored date, so a permanent feature with a date still
        // returns null rather than a span.
        if (IsPermanent || !ExpirationDate.HasValue)
        {
            return null;
        }
        // Negative once the date has passed. For example, a feature that expired two days before
        // now gives minus two days.
        return ExpirationDate.Value - now;
    }

    /// <summary>
    /// Number of borrowed licenses, counted within the used licenses.
    /// </summary>
    public int BorrowedLicenses { get; }

    /// <summary>
    /// Determines if this is a permanent license.
    /// </summary>
    public bool IsPermanent { get; }

    /// <summary>
    /// List of active sessions checking out this feature.
    /// </summary>
    public IReadOnlyList<ActiveLicenseSession> ActiveSessions { get; }

    /// <summary>
    /// Initializes a LicenseFeature with full expiration and licensing status metadata.
    /// </summary>
    private LicenseFeature(
        string name,
        int totalLicenses,
        int usedLicenses,
        IReadOnlyList<ActiveLicenseSession> activeSessions,
        string? version,
        string? vendorDaemon,
        DateTimeOffset? expirationDate,
        int borrowedLicenses,
        bool isPermanent)
    {
        Name = name;
        TotalLicenses = totalLicenses;
        UsedLicenses = usedLicenses;
        // Create forwards a nullable list, so a missing list becomes an empty array and
        // ActiveSessions is never null.
        ActiveSessions = activeSessions ?? Array.Empty<ActiveLicenseSession>();
        Version = version;
        VendorDaemon = vendorDaemon;
        ExpirationDate = expirationDate;
        BorrowedLicenses = borrowedLicenses;
        IsPermanent = isPermanent;
    }

    /// <summary>
    /// Factory method to safely instantiate a LicenseFeature.
    /// </summary>
    public static Result<LicenseFeature> Create(
        string name,
        int totalLicenses,
        int usedLicenses,
        IReadOnlyList<ActiveLicenseSession>? activeSessions = null,
        string? version = null,
        string? vendorDaemon = null,
        DateTimeOffset? expirationDate = null,
        int borrowedLicenses = 0,
        bool isPermanent = false)
    {
        // Checks run in order and only the first failing rule is reported.
        if (string.IsNullOrWhiteSpace(name))
        {
            return Result<LicenseFeature>.Failure(Error.Failure("LicenseFeature.EmptyName", "Feature name cannot be empty."));
        }

        // Zero is allowed and means uncounted. AvailableLicenses then returns int.MaxValue and
        // utilization is 0.
        if (totalLicenses < 0)
        {
            return Result<LicenseFeature>.Failure(Error.Failure("LicenseFeature.NegativeTotal", "Total licenses cannot be negative."));
        }

        // Used may exceed total and is not rejected here. With total 10 and used 12,
        // AvailableLicenses clamps to 0, utilization is 120 and IsExhausted is true.
        if (usedLicenses < 0)
        {
            return Result<LicenseFeature>.Failure(Error.Failure("LicenseFeature.NegativeUsed", "Used licenses count cannot be negative."));
        }

        // Borrowed seats are counted inside the used seats, so with used 5 the valid range is 0 to
        // 5.
        if (borrowedLicenses < 0 || borrowedLicenses > usedLicenses)
        {
            return Result<LicenseFeature>.Failure(Error.Failure("LicenseFeature.InvalidBorrowed", "Borrowed licenses count must be between 0 and used licenses count."));
        }

        // Names and labels are trimmed. A blank or whitespace-only version or daemon is stored as
        // null rather than as an empty string.
        return Result<LicenseFeature>.Success(new LicenseFeature(
            name: name.Trim(),
            totalLicenses: totalLicenses,
            usedLicenses: usedLicenses,
            activeSessions: activeSessions,
            version: string.IsNullOrWhiteSpace(version) ? null : version.Trim(),
            vendorDaemon: string.IsNullOrWhiteSpace(vendorDaemon) ? null : vendorDaemon.Trim(),
            expirationDate: expirationDate,
            borrowedLicenses: borrowedLicenses,
            isPermanent: isPermanent));
    }
}

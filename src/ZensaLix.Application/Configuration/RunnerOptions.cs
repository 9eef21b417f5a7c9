namespace ZensaLix.Application.Configuration;

/// <summary>
/// Configuration options for the FlexNet lmutil execution process.
/// </summary>
public sealed record RunnerOptions
{
    /// <summary>
    /// The maximum time to wait for lmutil execution.
    /// Defaults to 30 seconds.
    /// </summary>
    public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Indicates whether the timeout is enabled.
    /// </summary>
    public bool EnableTimeout { get; set; } = true;

    /// <summary>
    /// Optional custom path to the lmutil executable (manual override).
    /// </summary>
    public string? ConfiguredLmutilPath { get; set; }

    /// <summary>
    /// Days threshold to consider a license as expiring soon (Yellow status).
    /// Valid range: 1 to 365 days. Defaults to 45.
    /// </summary>
    private int _expirationAlertDays = 45;
    public int ExpirationAlertDays
    {
        get => _expirationAlertDays;
        // Out-of-range values fall back to the default of 45 rather than clamping to the nearest
        // bound, so 0 and 400 both become 45, not 1 or 365. The stored value therefore always
        // stays within 1 to 365.
        set => _expirationAlertDays = (value >= 1 && value <= 365) ? value : 45;
    }

    /// <summary>
    /// Gets the effective timeout duration (Timeout.InfiniteTimeSpan when the timeout is disabled).
    /// </summary>
    public TimeSpan EffectiveTimeout => EnableTimeout ? DefaultTimeout : Timeout.InfiniteTimeSpan;
}

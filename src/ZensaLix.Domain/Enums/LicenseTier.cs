namespace ZensaLix.Domain.Enums;

/// <summary>
/// Product license tiers defining capacity limits and available capabilities.
/// </summary>
public enum LicenseTier
{
    /// <summary>
    /// Free tier with basic features.
    /// </summary>
    Community = 0,

    /// <summary>
    /// Professional tier with expanded capabilities.
    /// </summary>
    Professional = 1,

    /// <summary>
    /// Enterprise tier with the full feature set.
    /// </summary>
    Enterprise = 2,

    /// <summary>
    /// Time-limited evaluation tier without on-demand checks.
    /// </summary>
    Trial = 3
}

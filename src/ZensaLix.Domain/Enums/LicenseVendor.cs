namespace ZensaLix.Domain.Enums;

/// <summary>
/// Supported License Management (Vendor) platforms.
/// </summary>
public enum LicenseVendor
{
    /// <summary>
    /// Flexera FlexNet / FlexLM (lmstat compatible protocol).
    /// </summary>
    FlexNet = 1,

    /// <summary>
    /// Dassault Systemes SIMULIA License Server (DSLS).
    /// </summary>
    DSLS = 2,

    /// <summary>
    /// Reprise License Manager (RLM).
    /// </summary>
    RLM = 3
}

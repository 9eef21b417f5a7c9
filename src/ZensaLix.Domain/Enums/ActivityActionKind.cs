namespace ZensaLix.Domain.Enums;

/// <summary>
/// Defines categorized user interaction scenarios recorded in the system's activity ledger.
/// </summary>
public enum ActivityActionKind
{
    /// <summary>
    /// New license server configuration instance was added to the monitoring suite.
    /// </summary>
    ServerCreated = 1,

    /// <summary>
    /// Server configuration properties (host, vendor, favorite, tags) were modified.
    /// </summary>
    ServerUpdated = 2,

    /// <summary>
    /// Server configuration was removed from monitoring.
    /// </summary>
    ServerDeleted = 3,

    /// <summary>
    /// Operator triggered an immediate manual health/license check for a registered server.
    /// </summary>
    ManualCheckExecuted = 4,

    /// <summary>
    /// Server and tag configuration data was imported.
    /// </summary>
    ConfigImported = 5,

    /// <summary>
    /// Server and tag configuration data was exported.
    /// </summary>
    ConfigExported = 6,

    /// <summary>
    /// Polling health socket timeout period or item expiration indication thresholds were changed.
    /// </summary>
    TimeoutSettingsChanged = 7,

    /// <summary>
    /// Product license was activated.
    /// </summary>
    AppLicenseActivated = 8,

    /// <summary>
    /// Product license was removed.
    /// </summary>
    AppLicenseRemoved = 9,

    /// <summary>
    /// Ad-hoc Live Lookup manual search executed (successful UI search counter increment).
    /// </summary>
    AdHocCheckExecuted = 10,

    /// <summary>
    /// New tag catalog entry created inside tag preferences view.
    /// </summary>
    TagCreated = 11,

    /// <summary>
    /// Tag catalog entry color or name updated inside tag preferences view.
    /// </summary>
    TagUpdated = 12,

    /// <summary>
    /// Tag catalog entry deleted from tag preferences view.
    /// </summary>
    TagDeleted = 13
}

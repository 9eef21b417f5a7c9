namespace ZensaLix.Domain.Enums;

/// <summary>
/// Enumeration representing the diagnostic health state of a license server.
/// </summary>
public enum ServerHealthStatus
{
    /// <summary>
    /// State is currently unknown (default state before check execution).
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Server is reachable, running, and responding to requests normally.
    /// </summary>
    Online = 1,

    /// <summary>
    /// Server responded but reported non-critical alerts or a secondary license expired.
    /// </summary>
    Warning = 2,

    /// <summary>
    /// Server process is down, stopped, or internal socket is broken (OFFLINE per FlexNet specs).
    /// </summary>
    Offline = 3,

    /// <summary>
    /// Network timeout exceeded or connection actively rejected (UNREACHABLE in UI).
    /// </summary>
    Unreachable = 4
}

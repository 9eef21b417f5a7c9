using ZensaLix.Domain.Enums;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Application.UseCases.CheckLicense;

/// <summary>
/// Command parameters to execute a license check for a target or registered server.
/// </summary>
public sealed record CheckLicenseCommand(
    Guid? ServerId = null,
    ServerTarget? Target = null,
    LicenseVendor? Vendor = null,
    TimeSpan? TimeoutOverride = null,
    string? LmutilPathOverride = null,
    bool IsAdHoc = false);

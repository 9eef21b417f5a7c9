/*
 * Immutable records that carry a license's payload fields, a computed license status, and the raw
 * license text submitted for activation.
 */
using System;
using ZensaLix.Domain.Entities;

namespace ZensaLix.Application.Contracts;

public sealed record LicensePayloadDto(Guid LicenseId, string CustomerName, string CustomerEmail, string HardwareFingerprint, int Tier, int MaxServers, DateTimeOffset IssuedAt, DateTimeOffset? ExpiresAt);

/// <summary>
/// ValidationError defaults to null, so callers that omit it get a status with no error text.
/// </summary>
public sealed record LicenseStatusDto(string CurrentHwid, string TierName, int Tier, bool IsCommercial, bool IsValid, string? CustomerName, string? CustomerEmail, DateTimeOffset? ExpiresAt, int? DaysRemaining, int MaxServersAllowed, int CurrentServersCount, string? ValidationError = null);

public sealed record ActivateLicensePayload(string LicenseText);

/*
 * Immutable record of a server's parsed health status, optional version, feature list and optional
 * error diagnosis.
 */
using System.Collections.Generic;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Enums;

namespace ZensaLix.Application.Contracts;

public sealed record ParsedServerSnapshot(ServerHealthStatus Status, string? ServerVersion, IReadOnlyList<LicenseFeature> Features, string? RawErrorDiagnosis = null);

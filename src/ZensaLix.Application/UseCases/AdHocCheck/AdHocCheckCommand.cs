/*
 * Carries a one-off check's host, port and optional lmutil path.
 */
namespace ZensaLix.Application.UseCases.AdHocCheck;

public sealed record AdHocCheckCommand(string Host, int Port, string? LmutilPathOverride = null);

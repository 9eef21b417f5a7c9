namespace ZensaLix.Application.UseCases.ResetStartupServerStatus;

/// <summary>
/// Result of resetting temporary server statuses on application load.
/// </summary>
public sealed record ResetStartupServerStatusResult(int ServersResetCount);

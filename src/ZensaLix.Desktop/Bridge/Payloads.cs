namespace ZensaLix.Desktop.Bridge;

public sealed record CheckServerPayload(string? Target = null, string? ServerId = null);
public sealed record AdHocCheckPayload(string Host, int Port);
public sealed record ToggleFavoritePayload(string ServerId);
public sealed record ImportConfigPayload(string Content);
public sealed record ValidateBinaryPathPayload(string Path);

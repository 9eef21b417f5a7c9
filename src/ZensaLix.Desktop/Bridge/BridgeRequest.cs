/*
 * Immutable record holding a request's id, action name and optional JSON payload, which defaults
 * to null.
 */
namespace ZensaLix.Desktop.Bridge;

public sealed record BridgeRequest(
    string Id,
    string Action,
    string? PayloadJson = null);

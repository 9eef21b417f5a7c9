/*
 * Represents the result of one bridge call: success with optional JSON data, or failure with an
 * error code and message.
 */
using System.Text.Json;

namespace ZensaLix.Desktop.Bridge;

public sealed record BridgeResponse(
    string Id,
    bool Success,
    string? DataJson = null,
    string? ErrorCode = null,
    string? ErrorMessage = null)
{
    public static BridgeResponse Ok(string id, string? dataJson = null) =>
        new(id, Success: true, DataJson: dataJson);

    /// <summary>
    /// Fail leaves DataJson null, and Ok leaves both error fields null.
    /// </summary>
    public static BridgeResponse Fail(string id, string code, string message) =>
        new(id, Success: false, ErrorCode: code, ErrorMessage: message);
}

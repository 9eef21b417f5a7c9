/*
 * Declares an asynchronous contract that turns each bridge request into a response, with optional
 * cancellation.
 */
using System.Text.Json;

namespace ZensaLix.Desktop.Bridge;

public interface IDesktopBridgeDispatcher
{
    Task<BridgeResponse> DispatchAsync(BridgeRequest request, CancellationToken cancellationToken = default);
}

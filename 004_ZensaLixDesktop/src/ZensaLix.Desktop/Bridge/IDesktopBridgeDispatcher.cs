using ZensaLix.Application.Options;
using ZensaLix.Application.Scanning;
using System.Text.Json;

namespace ZensaLix.Desktop.Bridge;

public interface IDesktopBridgeDispatcher
{
    Task<BridgeResponse> DispatchAsync(BridgeRequest request, CancellationToken cancellationToken = default);
}

/*
 * Labels traffic entries as WebSocket send, receive or lifecycle events, or HTTP requests and
 * responses.
 */
namespace TorvoNex.Core.Data
{
    public enum PacketType
    {
        WssSent,
        WssReceived,
        WssHandshake,
        WssClosed,
        WssError,
        HttpRequest,
        HttpResponse
    }
}

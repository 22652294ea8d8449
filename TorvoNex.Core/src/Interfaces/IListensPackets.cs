/*
 * A single callback through which implementers are handed a BaseMessage.
 */
using TorvoNex.Core.Messages;

namespace TorvoNex.Core.Interfaces
{
    public interface IListensPackets
    {
        void MessageReceived(BaseMessage message);
    }
}

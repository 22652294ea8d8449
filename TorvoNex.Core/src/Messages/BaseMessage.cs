using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Network;

namespace TorvoNex.Core.Messages
{
    /// <summary>
    /// Common base of every game message, so IListensPackets listeners share one parameter type.
    /// Concrete messages also implement IMessage for their static MESSAGE_NAME.
    /// </summary>
    public abstract class BaseMessage : IModule
    {
        public abstract void Read(ByteBufferReader input);
        public abstract void Write(ByteBufferWriter output);
    }
}

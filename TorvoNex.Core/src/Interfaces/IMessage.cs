/*
 * Extends IModule with a static abstract MESSAGE_NAME, so implementing types supply a name
 * reachable without an instance.
 */
using TorvoNex.Core.Network;

namespace TorvoNex.Core.Interfaces
{
    public interface IMessage : IModule
    {
        static abstract string MESSAGE_NAME { get; }

        void Read(ByteBufferReader input);
        void Write(ByteBufferWriter output);
    }
}

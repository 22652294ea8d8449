/*
 * Implementers read their state from a ByteBufferReader and write it to a ByteBufferWriter.
 */
using TorvoNex.Core.Network;

namespace TorvoNex.Core.Interfaces
{
    public interface IModule
    {
        void Read(ByteBufferReader input);
        void Write(ByteBufferWriter output);
    }
}

/*
 * Builds a binary payload in a growable in-memory stream, writing integers, floats, booleans and
 * length-prefixed UTF-8 strings in big- or little-endian order as set by BigEndian, which can
 * change between writes. Wider writers build on narrower ones. A 64-bit value becomes two 32-bit
 * writes, and floats and doubles are written as their raw IEEE bit patterns through the integer
 * writers. Unsigned values reuse the signed writer of the same width, so byte order is decided
 * once per width. ToArray copies out what has been written, and Clear empties the stream so the
 * writer can be reused.
 */
using System;
using System.IO;
using System.Text;

namespace TorvoNex.Core.Network
{
    /// <summary>
    /// Binary buffer writer for network packet construction.
    /// Supports both Big-Endian and Little-Endian formats.
    /// </summary>
    public class ByteBufferWriter
    {
        /// <summary>
        /// The stream's Length is the payload size. If Position is moved back before the end, later
        /// writes overwrite the bytes already there instead of inserting new ones.
        /// </summary>
        private readonly MemoryStream _stream;

        /// <summary>
        /// Whether the binary data is formatted in Big-Endian. (Default: true)
        /// </summary>
        public bool BigEndian { get; set; } = true;

        /// <summary>
        /// Current write position in the stream.
        /// </summary>
        public long Position
        {
            get => _stream.Position;
            // Clamping to the range 0 to Length lets a caller seek back to patch a field, but
            // never past the end to leave a gap. With 10 bytes written, setting 25 puts the cursor
            // at 10.
            set => _stream.Position = Math.Clamp(value, 0, _stream.Length);
        }

        /// <summary>
        /// Current length of constructed payload.
        /// </summary>
        public long Length => _stream.Length;

        public ByteBufferWriter(bool bigEndian = true)
        {
            _stream = new MemoryStream();
            BigEndian = bigEndian;
        }

        public ByteBufferWriter(int initialCapacity, bool bigEndian = true)
        {
            // The capacity only pre-sizes the backing array; Length still starts at zero.
            _stream = new MemoryStream(initialCapacity);
            BigEndian = bigEndian;
        }

        public void WriteByte(byte value) => _stream.WriteByte(value);
        public void WriteSByte(sbyte value) => _stream.WriteByte((byte)value);

        public void WriteBool(bool value) => _stream.WriteByte((byte)(value ? 1 : 0));
        public void WriteBoolean(bool value) => WriteBool(value);

        public void WriteShort(short value)
        {
            if (BigEndian)
            {
                // Big-endian writes the high byte first, so 0x1234 is written as 12 34. The
                // little-endian branch writes 34 12.
                _stream.WriteByte((byte)((value >> 8) & 0xFF));
                _stream.WriteByte((byte)(value & 0xFF));
            }
            else
            {
                _stream.WriteByte((byte)(value & 0xFF));
                _stream.WriteByte((byte)((value >> 8) & 0xFF));
            }
        }
        public void WriteInt16(short value) => WriteShort(value);

        /// <summary>
        /// The cast keeps the bits unchanged, so 65535 is written as FF FF, the same bytes as short
        /// -1.
        /// </summary>
        public void WriteUShort(ushort value) => WriteShort((short)value);
        public void WriteUInt16(ushort value) => WriteUShort(value);

        public void WriteInt(int value)
        {
            if (BigEndian)
            {
                // Shifting a negative int fills the top with sign bits, but the & 0xFF mask keeps
                // only the wanted byte. For example, -2 is written as FF FF FF FE.
                _stream.WriteByte((byte)((value >> 24) & 0xFF));
                _stream.WriteByte((byte)((value >> 16) & 0xFF));
                _stream.WriteByte((byte)((value >> 8) & 0xFF));
                _stream.WriteByte((byte)(value & 0xFF));
            }
            else
            {
                _stream.WriteByte((byte)(value & 0xFF));
                _stream.WriteByte((byte)((value >> 8) & 0xFF));
                _stream.WriteByte((byte)((value >> 16) & 0xFF));
                _stream.WriteByte((byte)((value >> 24) & 0xFF));
            }
        }
        public void WriteInt32(int value) => WriteInt(value);

        public void WriteUInt(uint value) => WriteInt((int)value);
        public void WriteUInt32(uint value) => WriteUInt(value);

        public void WriteLong(long value)
        {
            if (BigEndian)
            {
                // In big-endian the high half goes first, and each half is itself big-endian, so
                // 0x0102030405060708 is written as 01 02 03 04 05 06 07 08. In little-endian the
                // low half goes first, giving 08 07 06 05 04 03 02 01.
                WriteInt((int)(value >> 32));
                WriteInt((int)value);
            }
            else
            {
                WriteInt((int)value);
                WriteInt((int)(value >> 32));
            }
        }
        public void WriteInt64(long value) => WriteLong(value);

        public void WriteULong(ulong value) => WriteLong((long)value);
        public void WriteUInt64(ulong value) => WriteULong(value);

        public void WriteFloat(float value)
        {
            // The float's bit pattern is written, not a converted number. 1.0f goes out as
            // 0x3F800000, which is 3F 80 00 00 in big-endian.
            var bits = BitConverter.SingleToInt32Bits(value);
            WriteInt(bits);
        }
        public void WriteSingle(float value) => WriteFloat(value);

        public void WriteDouble(double value)
        {
            var bits = BitConverter.DoubleToInt64Bits(value);
            WriteLong(bits);
        }

        /// <summary>
        /// Write a UTF-8 encoded string prefixed with its byte length as an unsigned short.
        /// </summary>
        public void WriteString(string value)
        {
            // Null and empty strings both produce only a two-byte zero prefix, so a reader cannot
            // tell them apart.
            if (string.IsNullOrEmpty(value))
            {
                WriteUShort(0);
                return;
            }

            var bytes = Encoding.UTF8.GetBytes(value);
            // The prefix counts UTF-8 bytes, not characters. "é" encodes to two bytes, so it is
            // written as 00 02 C3 A9 in big-endian.
            WriteUShort((ushort)bytes.Length);
            _stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Write raw bytes to the payload stream.
        /// </summary>
        public void WriteBytes(byte[] buffer)
        {
            // A null or empty array writes nothing and adds no length prefix. The caller must
            // write the length if the reader needs it.
            if (buffer == null || buffer.Length == 0) return;
            _stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Write a segment of bytes to the payload stream.
        /// </summary>
        public void WriteBytes(byte[] buffer, int offset, int count)
        {
            // Only a null buffer or a count of zero or less is skipped here; otherwise offset and
            // count go to the stream unchanged.
            if (buffer == null || count <= 0) return;
            _stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Returns the raw byte array payload created so far.
        /// </summary>
        public byte[] ToArray() => _stream.ToArray();

        /// <summary>
        /// Clear the buffer content.
        /// </summary>
        public void Clear()
        {
            // Setting the length to zero discards the payload, so a ToArray call right after
            // returns an empty array. Setting Position to 0 makes the next write start at the
            // beginning.
            _stream.SetLength(0);
            _stream.Position = 0;
        }
    }
}

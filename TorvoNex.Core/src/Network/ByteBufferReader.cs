using System;
using System.IO;
using System.Text;

namespace TorvoNex.Core.Network
{
    /// <summary>
    /// Binary buffer reader for network packet parsing.
    /// Supports both Big-Endian and Little-Endian formats.
    /// </summary>
    public class ByteBufferReader
    {
        private readonly byte[] _buffer;
        private int _position;

        /// <summary>
        /// Whether the binary data is formatted in Big-Endian. (Default: true)
        /// </summary>
        public bool BigEndian { get; set; } = true;

        /// <summary>
        /// Current read position in the buffer.
        /// </summary>
        public int Position
        {
            get => _position;
            // Clamped to [0, Length]. Position equal to Length is valid and leaves 0 bytes
            // remaining.
            set => _position = Math.Clamp(value, 0, _buffer.Length);
        }

        /// <summary>
        /// Total length of the underlying buffer.
        /// </summary>
        public int Length => _buffer.Length;

        /// <summary>
        /// Number of bytes remaining to be read from current position.
        /// </summary>
        public int BytesRemaining => Math.Max(0, _buffer.Length - _position);

        public ByteBufferReader(byte[] buffer, bool bigEndian = true)
        {
            // Keeps the caller's array, so later writes to it are visible to reads. The segment
            // constructor copies its bytes instead.
            _buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
            _position = 0;
            BigEndian = bigEndian;
        }

        public ByteBufferReader(ArraySegment<byte> segment, bool bigEndian = true)
        {
            if (segment.Array == null)
                throw new ArgumentNullException(nameof(segment));

            _buffer = new byte[segment.Count];
            Buffer.BlockCopy(segment.Array, segment.Offset, _buffer, 0, segment.Count);
            _position = 0;
            BigEndian = bigEndian;
        }

        /// <summary>
        /// Read an unsigned 8-bit byte.
        /// </summary>
        public byte ReadByte()
        {
            EnsureReadable(1);
            return _buffer[_position++];
        }

        /// <summary>
        /// Read a signed 8-bit byte.
        /// </summary>
        public sbyte ReadSByte() => (sbyte)ReadByte();

        /// <summary>
        /// Read a boolean byte (0 = false, else = true).
        /// </summary>
        public bool ReadBool() => ReadByte() != 0;
        public bool ReadBoolean() => ReadBool();

        /// <summary>
        /// Read a signed 16-bit integer.
        /// </summary>
        public short ReadShort()
        {
            EnsureReadable(2);
            short val;
            // The int result is cast to short, so bit 15 becomes the sign. Bytes FF FE read
            // big-endian give -2, and ReadUShort gives 65534 from the same bytes.
            if (BigEndian)
                val = (short)((_buffer[_position] << 8) | _buffer[_position + 1]);
            else
                val = (short)(_buffer[_position] | (_buffer[_position + 1] << 8));
            
            _position += 2;
            return val;
        }
        public short ReadInt16() => ReadShort();

        /// <summary>
        /// Read an unsigned 16-bit integer.
        /// </summary>
        public ushort ReadUShort() => (ushort)ReadShort();
        public ushort ReadUInt16() => ReadUShort();

        /// <summary>
        /// Read a standard signed 32-bit integer.
        /// </summary>
        public int ReadInt()
        {
            EnsureReadable(4);
            int val;
            if (BigEndian)
            {
                // The first byte shifted by 24 lands in the sign bit, so 80 00 00 00 reads as
                // int.MinValue.
                val = (_buffer[_position] << 24) |
                      (_buffer[_position + 1] << 16) |
                      (_buffer[_position + 2] << 8) |
                      _buffer[_position + 3];
            }
            else
            {
                val = _buffer[_position] |
                      (_buffer[_position + 1] << 8) |
                      (_buffer[_position + 2] << 16) |
                      (_buffer[_position + 3] << 24);
            }

            _position += 4;
            return val;
        }
        public int ReadInt32() => ReadInt();

        /// <summary>
        /// Read an unsigned 32-bit integer.
        /// </summary>
        public uint ReadUInt() => (uint)ReadInt();
        public uint ReadUInt32() => ReadUInt();

        /// <summary>
        /// Read a standard signed 64-bit integer.
        /// </summary>
        public long ReadLong()
        {
            // All 8 bytes are checked up front, so a short buffer throws before the first half
            // advances Position.
            EnsureReadable(8);
            long val;
            if (BigEndian)
            {
                // Each half is read with the current byte order, and little-endian reads the low
                // word first. Bytes 01 through 08 read big-endian give 0x0102030405060708.
                uint upper = (uint)ReadInt();
                uint lower = (uint)ReadInt();
                val = ((long)upper << 32) | lower;
            }
            else
            {
                uint lower = (uint)ReadInt();
                uint upper = (uint)ReadInt();
                val = ((long)upper << 32) | lower;
            }
            return val;
        }
        public long ReadInt64() => ReadLong();

        /// <summary>
        /// Read an unsigned 64-bit integer.
        /// </summary>
        public ulong ReadULong() => (ulong)ReadLong();
        public ulong ReadUInt64() => ReadULong();

        /// <summary>
        /// Read a float (32-bit IEEE 754 floating point).
        /// </summary>
        public float ReadFloat()
        {
            // The float bits use the same byte order as ReadInt.
            int val = ReadInt();
            return BitConverter.Int32BitsToSingle(val);
        }
        public float ReadSingle() => ReadFloat();

        /// <summary>
        /// Read a double (64-bit IEEE 754 floating point).
        /// </summary>
        public double ReadDouble()
        {
            long val = ReadLong();
            return BitConverter.Int64BitsToDouble(val);
        }

        /// <summary>
        /// Read a UTF-8 encoded string prefixed with an unsigned short length.
        /// </summary>
        public string ReadString()
        {
            // The 2-byte prefix counts UTF-8 bytes, not characters, and is consumed even when it
            // is 0.
            ushort len = ReadUShort();
            if (len == 0) return string.Empty;

            // A length larger than the remaining bytes throws after the prefix has already been
            // consumed.
            EnsureReadable(len);
            string val = Encoding.UTF8.GetString(_buffer, _position, len);
            _position += len;
            return val;
        }

        /// <summary>
        /// Read raw sequential bytes.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            // Zero or negative counts return an empty array without moving Position.
            if (count <= 0) return Array.Empty<byte>();

            EnsureReadable(count);
            var bytes = new byte[count];
            Buffer.BlockCopy(_buffer, _position, bytes, 0, count);
            _position += count;
            return bytes;
        }

        /// <summary>
        /// Returns the raw byte array representation of the entire buffer.
        /// </summary>
        public byte[] ToArray()
        {
            // Copies the whole buffer regardless of Position.
            var copy = new byte[_buffer.Length];
            Buffer.BlockCopy(_buffer, 0, copy, 0, _buffer.Length);
            return copy;
        }

        private void EnsureReadable(int bytesToRead)
        {
            // EndOfStreamException is the only failure for short input, and Position is unchanged
            // when it is thrown.
            if (_position + bytesToRead > _buffer.Length)
            {
                throw new EndOfStreamException($"Cannot read {bytesToRead} bytes at position {_position}. Buffer size is {_buffer.Length}.");
            }
        }
    }
}

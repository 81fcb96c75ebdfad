/*
 * Swaps the standard reader's little-endian integer reads for big-endian ones, so code that calls
 * ReadUInt16, ReadInt32 and the like gets big-endian values without changing its calls. Each
 * override reads the exact byte count, throws EndOfStreamException on a short read, and reverses
 * the bytes only when BitConverter works in little-endian. Int16, Single, Double and Decimal reads
 * throw NotImplementedException instead of falling back to little-endian.
 */
using System;
using System.IO;

namespace sydaro.util
{
    public class BinaryReader_BE : BinaryReader
    {
        public BinaryReader_BE(Stream stream)
            : base(stream)
        {
        }

        /// <summary>
        /// E.g. bytes 0x12 0x34 give 0x1234, which is 4660.
        /// </summary>
        public override UInt16 ReadUInt16()
        {
            // read stream in BigEndian byte order
            byte[] i_temp = ReadBytes(2);
            // ReadBytes returns a shorter array at end of stream rather than throwing, so the
            // length is checked here.
            if (i_temp.Length < 2)
            {
                throw new EndOfStreamException();
            }
            // On a big-endian host the bytes are already in the order BitConverter expects.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(i_temp);
            }
            return BitConverter.ToUInt16(i_temp, 0);
        }
        /// <summary>
        /// E.g. bytes 00 00 01 00 give 256.
        /// </summary>
        public override UInt32 ReadUInt32()
        {
            // read stream in BigEndian byte order
            byte[] i_temp = ReadBytes(4);
            if (i_temp.Length < 4)
            {
                throw new EndOfStreamException();
            }
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(i_temp);
            }
            return BitConverter.ToUInt32(i_temp, 0);
        }
        /// <summary>
        /// Same as ReadUInt32 but signed, so bytes FF FF FF FE give -2.
        /// </summary>
        public override Int32 ReadInt32()
        {
            // read stream in BigEndian byte order
            byte[] i_temp = ReadBytes(4);
            if (i_temp.Length < 4)
            {
                throw new EndOfStreamException();
            }
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(i_temp);
            }
            return BitConverter.ToInt32(i_temp, 0);
        }
        public override UInt64 ReadUInt64()
        {
            // read stream in BigEndian byte order
            byte[] i_temp = ReadBytes(8);
            if (i_temp.Length < 8)
            {
                throw new EndOfStreamException();
            }
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(i_temp);
            }
            return BitConverter.ToUInt64(i_temp, 0);
        }
        public override Int64 ReadInt64()
        {
            // read stream in BigEndian byte order
            byte[] i_temp = ReadBytes(8);
            if (i_temp.Length < 8)
            {
                throw new EndOfStreamException();
            }
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(i_temp);
            }
            return BitConverter.ToInt64(i_temp, 0);
        }
        /// <summary>
        /// These overrides throw, so a caller relying on them from the base class fails at runtime.
        /// </summary>
        public override Decimal ReadDecimal()
        {
            throw new NotImplementedException("Code this if you need it");
        }
        public override Double ReadDouble()
        {
            throw new NotImplementedException("Code this if you need it");
        }
        public override Int16 ReadInt16()
        {
            throw new NotImplementedException("Code this if you need it");
        }
        public override Single ReadSingle()
        {
            throw new NotImplementedException("Code this if you need it");
        }
    }
}

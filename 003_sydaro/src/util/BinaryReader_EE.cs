/*
 * Keeps all base little-endian reads unchanged and adds separate _BE methods that read big-endian
 * integers and floating-point values. Each method reads the byte count for its type and always
 * reverses the bytes before calling BitConverter, so the result matches big-endian order when
 * BitConverter works in little-endian.
 */
using System;
using System.IO;

namespace sydaro.util
{
    public class BinaryReader_EE : BinaryReader
    {
        public BinaryReader_EE(Stream stream)
            : base(stream)
        {
        }

        /// <summary>
        /// E.g. bytes FF FE give -2.
        /// </summary>
        public Int16 ReadInt16_BE()
        {
            // read stream in BigEndian byte order
            byte[] i_temp = ReadBytes(2);
            // No length check is made, so a short read at end of stream shows up as BitConverter's
            // ArgumentException rather than EndOfStreamException.
            Array.Reverse(i_temp);
            return BitConverter.ToInt16(i_temp, 0);
        }

        public UInt16 ReadUInt16_BE()
        {
            // read stream in BigEndian byte order
            byte[] i_temp = ReadBytes(2);
            Array.Reverse(i_temp);
            return BitConverter.ToUInt16(i_temp, 0);
        }

        public UInt32 ReadUInt32_BE()
        {
            // read stream in BigEndian byte order
            byte[] i_temp = ReadBytes(4);
            Array.Reverse(i_temp);
            return BitConverter.ToUInt32(i_temp, 0);
        }

        public Int32 ReadInt32_BE()
        {
            // read stream in BigEndian byte order
            byte[] i_temp = ReadBytes(4);
            Array.Reverse(i_temp);
            return BitConverter.ToInt32(i_temp, 0);
        }

        public UInt64 ReadUInt64_BE()
        {
            // read stream in BigEndian byte order
            byte[] i_temp = ReadBytes(8);
            Array.Reverse(i_temp);
            return BitConverter.ToUInt64(i_temp, 0);
        }

        public Int64 ReadInt64_BE()
        {
            // read stream in BigEndian byte order
            byte[] i_temp = ReadBytes(8);
            Array.Reverse(i_temp);
            return BitConverter.ToInt64(i_temp, 0);
        }

        /// <summary>
        /// The four bytes are reversed as a whole, which puts IEEE 754 bytes stored big-endian into
        /// the host's order.
        /// </summary>
        public Single ReadSingle_BE()
        {
            byte[] i_temp = ReadBytes(4);
            Array.Reverse(i_temp);
            return BitConverter.ToSingle(i_temp, 0);
        }

        public Double ReadDouble_BE()
        {
            byte[] i_temp = ReadBytes(8);
            Array.Reverse(i_temp);
            return BitConverter.ToDouble(i_temp, 0);
        }

        /// <summary>
        /// Throws NotImplementedException; there is no big-endian decimal read.
        /// </summary>
        public Decimal ReadDecimal_BE()
        {
            throw new NotImplementedException("Code this if you need it");
        }
    }
}

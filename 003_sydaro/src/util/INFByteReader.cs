/*
 * Converts between byte arrays and integers in both byte orders, and reads null-terminated data
 * from a BinaryReader. The fixed-width helpers read from index 0 or from a given offset, either
 * picking bytes by index or going through BitConverter with a reversal on big-endian hosts. None
 * of them keep state. The stream helpers seek back before returning, so the stream must be
 * seekable: readStreamUntilNull leaves it just past the bytes it returns, and peekStreamUInt16
 * leaves it where it was.
 */
using System;

namespace sydaro.util {
    public static class INFByteReader {
        public static byte[] longToDWordLE(long value) {
            // Keeps only the low 32 bits, so 0x100000102 becomes 0x00000102 and the method returns
            // 02 01 00 00 on any host.
            var littleEndian = BitConverter.GetBytes((UInt32) (value &  0xFFFFFFFF));
            if (!BitConverter.IsLittleEndian) {
                Array.Reverse(littleEndian);
            }
            return littleEndian;
        }

        public static long asUInt32ToLong(byte[] fourBytes) {
            return readBytesIntoLong_BE(fourBytes, 4);
        }

        public static long asUInt32ToLong_LE(byte[] fourBytes) {
            return readBytesIntoLong_LE(fourBytes, 4);
        }

        /// <summary>
        /// Copies the four bytes at start through start+3, so start+3 must lie inside data.
        /// </summary>
        public static long asUInt32ToLong_LE(byte[] data, int start) {
            return asUInt32ToLong_LE(new byte[]{data[start], data[start + 1], data[start + 2], data[start + 3]});
        }

        public static uint asDWordToUIn32_LE(byte[] data, int start) {
            return (uint) asUInt32ToLong_LE(data, start);    
        }

        public static uint readDWordIntoUInt32(byte[] littleEndian) {
            return (uint) readBytesIntoLong_LE(littleEndian, 4);
        }

        /// <summary>
        /// Walks from the highest index down, so the last byte ends up most significant. For
        /// example, {0x01,0x02,0x00,0x00} with 4 gives 0x0201 = 513. Only the first numberToRead
        /// bytes are read.
        /// </summary>
        public static long readBytesIntoLong_LE(byte[] littleendian, int numberToRead) {
            long result = 0;
            for (int i = 0; i < numberToRead; i++) {
                result <<= 8;
                result += littleendian[numberToRead - 1 - i];
            }
            return result;
        }

        /// <summary>
        /// Returns the distance from offset to the first zero byte, which is the string length. If
        /// there is no zero, it returns the number of bytes left after offset.
        /// </summary>
        public static int findNull(byte[] data, int offset) {
            for (var i = offset; i < data.Length; i++) {
                if (data[i] == 0x00) {
                    return i - offset;
                }
            }
            return data.Length - offset;    // didn't find any nulls.  Not right, but it shouldn't matter in this area.
        }

        /// <summary>
        /// Returns the same array, not a copy, when the last byte is non-zero or the array is
        /// empty. An all-zero array yields an empty array.
        /// </summary>
        public static byte[] readBytesTrimNull(byte[] bytes) { //Remove null from end of byte buffer.
            int lastIndex = -1;
            for (int i = bytes.Length - 1; i >=0; i--) {
                if (bytes[i] != 0) {
                    lastIndex = i;
                    break;
                }
            }
            if (lastIndex == bytes.Length - 1) {
                return bytes;
            }
            var newBytes = new byte[lastIndex + 1];
            Array.Copy(bytes, newBytes, newBytes.Length);
            return newBytes;
        }

        /// <summary>
        /// Most significant byte first: {0x00,0x00,0x01,0x02} with 4 gives 258.
        /// </summary>
        public static long readBytesIntoLong_BE(byte[] bigendian, int numberToRead) {
            long result = 0;
            for (int i = 0; i < numberToRead; i++) {
                result <<= 8;
                result += bigendian[i];
            }
            return result;
        }


        /// <summary>
        /// Scans ahead in chunks to find the first zero, then seeks back and reads only the bytes
        /// before it, so the terminator stays unread. A chunk shorter than chunksize, as ReadBytes
        /// returns at end of stream, also ends the scan with its length counted. If no zero appears
        /// within maxChunks chunks, it reads chunksize * maxChunks bytes.
        /// </summary>
        public static byte[] readStreamUntilNull(System.IO.BinaryReader br, int chunksize, int maxChunks) {
            var startPosition = br.BaseStream.Position;
            var data = br.ReadBytes(chunksize);
            var chunkOffset = 0;
            var nullFound = false;
            var lengthResult = 0;
            do {
                var offset = findNull(data, 0);
                if (offset != chunksize) {
                    nullFound = true;                            
                    // Turns the offset within the chunk into an absolute length: a zero at index 3
                    // of the second 16-byte chunk gives 19.
                    lengthResult = offset + (chunkOffset * chunksize);                        
                }
                data = br.ReadBytes(chunksize);
                chunkOffset++;
            } while (!nullFound && chunkOffset < maxChunks);

            if (!nullFound) {
                lengthResult = chunksize * maxChunks;    //not found, return max chunk
            }
            br.BaseStream.Position = startPosition;
            return br.ReadBytes(lengthResult);            
        }
        /// <summary>
        /// The byte at offset is the low byte and offset+1 the high byte: {0x34,0x12} gives 0x1234.
        /// </summary>
        public static UInt16 readBytesIntoUInt16_LE(byte[] data, int offset) {
            return (UInt16) ((UInt16)(data[offset + 1] << 8) + (UInt16)data[offset]);
        }

        /// <summary>
        /// ReadUInt16 reads little-endian. Restoring Position means the next read sees the same two
        /// bytes.
        /// </summary>
        public static UInt16 peekStreamUInt16(System.IO.BinaryReader br) {
            var currentLocation = br.BaseStream.Position;
            var result = br.ReadUInt16();
            br.BaseStream.Position = currentLocation;
            return result; 
        }

        /// <summary>
        /// All the GetLittleEndian methods follow one pattern. On little-endian hosts BitConverter
        /// reads in place; otherwise the bytes are copied out and reversed first. The result is the
        /// same on any host, and src is not modified.
        /// </summary>
        public static int GetLittleEndianInt(byte[] src, int offset) {
            if (BitConverter.IsLittleEndian) {
                return BitConverter.ToInt32(src, offset);
            }
            var endianness = new byte[4];
            Array.Copy(src, offset, endianness, 0, 4);
            Array.Reverse(endianness);
            return BitConverter.ToInt32(endianness, 0);
        }

        public static uint GetLittleEndianUInt(byte[] src, int offset) {
            if (BitConverter.IsLittleEndian) {
                return BitConverter.ToUInt32(src, offset);
            }
            var endianness = new byte[4];
            Array.Copy(src, offset, endianness, 0, 4);
            Array.Reverse(endianness);
            return BitConverter.ToUInt32(endianness, 0);
        }

        public static short GetLittleEndianShort(byte[] src, int offset) {
            if (BitConverter.IsLittleEndian) {
                return BitConverter.ToInt16(src, offset);
            }
            var endianness = new byte[2];
            Array.Copy(src, offset, endianness, 0, 2);
            Array.Reverse(endianness);
            return BitConverter.ToInt16(endianness, 0);
        }

        public static ushort GetLittleEndianUShort(byte[] src, int offset) {
            if (BitConverter.IsLittleEndian) {
                return BitConverter.ToUInt16(src, offset);
            }
            var endianness = new byte[2];
            Array.Copy(src, offset, endianness, 0, 2);
            Array.Reverse(endianness);
            return BitConverter.ToUInt16(endianness, 0);
        }

        public static long GetLittleEndianLong(byte[] src, int offset) {
            if (BitConverter.IsLittleEndian) {
                return BitConverter.ToInt64(src, offset);
            }
            var endianness = new byte[8];
            Array.Copy(src, offset, endianness, 0, 8);
            Array.Reverse(endianness);
            return BitConverter.ToInt64(endianness, 0);
        }

        public static ulong GetLittleEndianULong(byte[] src, int offset) {
            if (BitConverter.IsLittleEndian) {
                return BitConverter.ToUInt64(src, offset);
            }
            var endianness = new byte[8];
            Array.Copy(src, offset, endianness, 0, 8);
            Array.Reverse(endianness);
            return BitConverter.ToUInt64(endianness, 0);
        }
    }
}

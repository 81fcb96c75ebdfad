using System.IO;

namespace sydaro.util
{
    public static class VBAUtil
    {
        public const int SIGNATURE_LEN = 1; // excel binary spec's "signature"
        public const byte SIGNATURE = 0x01; // excel binary spec's "signature"

        public const int CHUNK_HEADER_SIZE = 3;

        public const int CHUNK_SIZE = 0x1000;
        public const int MASK_ISCOMPRESSED = 0x8000;
        public const int MASK_MAGIC = 0x7000;
        public const int MASK_SIZE = 0x0FFF;

        public const int MAGIC_VALUE = 0x3;
        public const int SIZE_OFFSET = 3;

        public const int MASK_FLAG_0 = 0x01;
        public const int MASK_FLAG_1 = 0x02;
        public const int MASK_FLAG_2 = 0x04;
        public const int MASK_FLAG_3 = 0x08;
        public const int MASK_FLAG_4 = 0x10;
        public const int MASK_FLAG_5 = 0x20;
        public const int MASK_FLAG_6 = 0x40;
        public const int MASK_FLAG_7 = 0x80;

        public const int OFFSET_MIN_BITS = 4;
        public const int OFFSET_MAX_BITS = 12;
        /// <summary>
        /// One two-byte copy token. The split between offset bits and length bits depends on how
        /// much has been decompressed so far.
        /// </summary>
        private class CopyToken
        {
            private ushort m_rawValue;
            private ushort m_offsetCode;
            private ushort m_lengthCode;

            public CopyToken(byte[] twoBytes, long currentOutputLength)
            {
                m_rawValue = INFByteReader.readBytesIntoUInt16_LE(twoBytes, 0);

                // Offset width is ceil(log2(bytes decompressed so far in this chunk)) clamped to
                // 4..12. 100 bytes gives 7 offset bits and 9 length bits.
                var offsetBits = (int)System.Math.Ceiling(System.Math.Log(currentOutputLength, 2));
                if (offsetBits < VBAUtil.OFFSET_MIN_BITS)
                {
                    offsetBits = VBAUtil.OFFSET_MIN_BITS;
                }
                else if (offsetBits > VBAUtil.OFFSET_MAX_BITS)
                {
                    offsetBits = VBAUtil.OFFSET_MAX_BITS;
                }

                m_offsetCode = m_rawValue;
                // MASK_FLAG_4 is 0x10, that is 16, the token width, so the top offsetBits bits
                // become the offset.
                m_offsetCode >>= VBAUtil.MASK_FLAG_4 - offsetBits;

                m_lengthCode = m_rawValue;
                // Shifting inside a ushort clears the top offsetBits bits and leaves the low bits
                // as the length.
                m_lengthCode <<= offsetBits;
                m_lengthCode >>= offsetBits;
            }

            public ushort getOffset()
            {
                return m_offsetCode;
            }

            public ushort getLength()
            {
                return m_lengthCode;
            }
        }

        public static byte[] decompressStreamData(byte[] rawData, out bool wasCompressed, out bool wasInvalid)
        {
            return decompressStreamData(rawData, out wasCompressed, out wasInvalid, 0);
        }


        /// <summary>
        /// Decompresses an EXCEL4XLM StreamData from https://msdn.microsoft.com/en-us/library/cc313152.aspx
        /// </summary>
        /// <param name="rawData">byte[] containing the raw data</param>
        /// <param name="wasCompressed">Will update flag to indicate whether the stream was actually compressed.</param>
        /// <param name="wasInvalid">Will update flag to indicate whether the stream was invalid in structure (wrong magic or missing a signature)</param>
        /// <param name="startAt">Where the signature/data starts in the stream</param>
        /// <returns>byte[] containing the raw data, if not WasInvalid originaldata[signflagsheader:] or originaldata[signflagds:signheaderAndItsSized] decompressed, where signheaderanditssized = 3 + ((flagsheader & 0x0FFF) + 1)</returns>
        public static byte[] decompressStreamData(byte[] rawData, out bool wasCompressed, out bool wasInvalid, int startAt)
        {
            wasCompressed = false;
            wasInvalid = true;
            // Returns the input unchanged, with wasInvalid left true, when there is no signature
            // byte or fewer than 3 bytes from startAt.
            if (startAt < 0 || (rawData.Length - startAt) < VBAUtil.CHUNK_HEADER_SIZE || rawData[startAt] != VBAUtil.SIGNATURE)
                return rawData;

            var signHeader = INFByteReader.readBytesIntoUInt16_LE(rawData, startAt + VBAUtil.SIGNATURE_LEN);
            // Magic occupies bits 12–14 of the first chunk header and must equal 3.
            if (((signHeader & VBAUtil.MASK_MAGIC) >> VBAUtil.OFFSET_MAX_BITS) != VBAUtil.MAGIC_VALUE)
                return rawData;

            wasInvalid = false;
            var isCompressed = signHeader & VBAUtil.MASK_ISCOMPRESSED;
            // This reflects only the first chunk's flag. Later chunks are read by their own
            // headers.
            wasCompressed = isCompressed != 0;

            var inStream = new MemoryStream(rawData, false);
            var inReader = new BinaryReader(inStream);
            var outStream = new MemoryStream(rawData.Length);
            // Positions the reader on the first chunk header, just after the signature byte.
            inStream.Position = startAt + VBAUtil.SIGNATURE_LEN;
            var originalLength = inStream.Length - 1;

            var moreChunks = true;
            while (inStream.Position < (originalLength) && moreChunks)
            {
                processChunk(inReader, outStream, out moreChunks);
            }
            byte[] retval = outStream.ToArray();

            outStream.Dispose();
            inReader.Close();
            inStream.Dispose();

            return retval;
        }

        /// <summary>
        /// Decodes one chunk into outStream. The header's low 12 bits plus 3 give the chunk size
        /// including its 2-byte header.
        /// </summary>
        public static void processChunk(BinaryReader inStream, MemoryStream outStream, out bool moreChunks)
        {
            // Counts the bytes consumed in the chunk, the 2-byte header included, against
            // sizeInBytes.
            long tokenLength = 0;

            // Copy tokens measure their offset/length split from the start of this chunk's output.
            long chunkOutputStart = outStream.Length;

            var chunkHeader = inStream.ReadUInt16();
            tokenLength += 2;
            var magic = chunkHeader & VBAUtil.MASK_MAGIC;
            magic >>= VBAUtil.OFFSET_MAX_BITS;
            if (magic != VBAUtil.MAGIC_VALUE)
            {
                // Unlike the initial check, a bad header on any chunk throws instead of returning
                // the raw data.
                throw new System.Exception("Invalid Magic in Chunk Header" + magic);
            }

            var sizeInBytes = chunkHeader & VBAUtil.MASK_SIZE;
            sizeInBytes += VBAUtil.SIZE_OFFSET;


            var isCompressed = chunkHeader & VBAUtil.MASK_ISCOMPRESSED;
            if (isCompressed == 0)
            {
                // Data is not compressed: the bytes after the header
                var unCompressedData = inStream.ReadBytes(sizeInBytes - (int)tokenLength);
                outStream.Write(unCompressedData, 0, unCompressedData.Length);
            }
            else
            {
                // Data is compressed

                try
                {
                    // The bound is checked per flag byte and per token, so the tokens stop at the
                    // declared chunk size even inside a flag group.
                    while (tokenLength < sizeInBytes)
                    {
                        var flags = inStream.ReadByte();
                        tokenLength++;
                        var flagsAr = setFlags(flags);

                        foreach (bool flag in flagsAr)
                        {
                            if (tokenLength >= sizeInBytes)
                                break;
                            if (flag)
                            {
                                // Flag = 1

                                var copyToken = new CopyToken(inStream.ReadBytes(2), outStream.Length - chunkOutputStart);
                                tokenLength += 2;
                                var offset = copyToken.getOffset();
                                var length = copyToken.getLength();
                                // Stored offsets and lengths are biased: offset +1 and length +3,
                                // so raw 0/0 means copy 3 bytes from 1 back.
                                offset++;
                                length += 3;

                                var origPos = outStream.Position;
                                outStream.Seek(-offset, SeekOrigin.Current);

                                var data = new byte[length];

                                // Overlapping copy: the source is shorter than the length, so the
                                // window repeats byte after byte, as with a run of one byte.
                                if (offset < length)
                                {
                                    outStream.Read(data, 0, offset);
                                    for (int i = offset; i < length; i++)
                                    {
                                        data[i] = data[i - offset];
                                    }
                                }
                                else
                                {
                                    //only read once
                                    outStream.Read(data, 0, length);
                                }
                                outStream.Position = origPos;
                                outStream.Write(data, 0, length);

                            } //end flags : i = 1

                            else // i = 0
                            {
                                var tokenRaw = inStream.ReadByte();
                                tokenLength++;
                                outStream.WriteByte(tokenRaw);
                            }
                        } // end flags : decompressing
                    }
                }
                catch (EndOfStreamException) { } // Do nothing except break
                catch (System.IndexOutOfRangeException) { } // Do nothing except break
                catch (IOException) { } // Do nothing except break
            } // Data was compressed
            moreChunks = inStream.BaseStream.Position < inStream.BaseStream.Length;
        }

        /// <summary>
        /// Bit 0 comes first, so tokens are processed least significant flag bit first.
        /// </summary>
        public static bool[] setFlags(byte flagsByte)
        {
            return new bool[8]
        {
        ((flagsByte & VBAUtil.MASK_FLAG_0) != 0x00),
        ((flagsByte & VBAUtil.MASK_FLAG_1) != 0x00),
        ((flagsByte & VBAUtil.MASK_FLAG_2) != 0x00),
        ((flagsByte & VBAUtil.MASK_FLAG_3) != 0x00),
        ((flagsByte & VBAUtil.MASK_FLAG_4) != 0x00),
        ((flagsByte & VBAUtil.MASK_FLAG_5) != 0x00),
        ((flagsByte & VBAUtil.MASK_FLAG_6) != 0x00),
        ((flagsByte & VBAUtil.MASK_FLAG_7) != 0x00)
        };
        }

    }
}

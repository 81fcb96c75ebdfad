using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;


namespace sydaro.util
{
    /**
	 * Utility class for compression and decompression of byte arrays
	 */
    public static class DeflateUtil
    {
        public static byte[] compress(byte[] rawData)
        {
            using (MemoryStream output = new MemoryStream())
            {
                // leaveOpen is true, so output survives disposal of the deflater, which flushes
                // the final block. ToArray must come after that.
                using (DeflateStream compressionStream = new DeflateStream(output, CompressionMode.Compress, true))
                {
                    compressionStream.Write(rawData, 0, rawData.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Raw deflate data with no zlib header handling. Read problems are reported through
        /// messages, not thrown.
        /// </summary>
        public static byte[] decompress(byte[] compressedData, List<String> messages)
        {
            MemoryStream ms = new MemoryStream(compressedData);
            byte[] decompressedData = decompress(ms, messages);
            ms.Dispose();
            return decompressedData;
        }

        public static byte[] decompress(MemoryStream compressedData, List<String> messages)
        {
            // leaveOpen is true, so the caller keeps ownership of compressedData.
            DeflateStream compressionStream = new DeflateStream(compressedData, CompressionMode.Decompress, true);
            byte[] res = readAllBytesFromStream(compressionStream, messages);
            compressionStream.Dispose();
            return res;
        }

        public static byte[] decompress(List<byte[]> chunks, bool skipZLibHeaderIfFound, List<String> messages)
        {
            int totalSize = 0;
            foreach (byte[] chunk in chunks)
            {
                totalSize += chunk.Length;
            }
            //A stream at least twice the size of the source is half backed in, half reallocated:
            //it shouldn't be >2 unless there is something really bad going on.
            MemoryStream ms = new MemoryStream(totalSize * 2);
            foreach (byte[] stage in chunks)
            {
                ms.Write(stage, 0, stage.Length);
                ms.Flush();
            }
            // Rewinds so the header check and inflate start at the first byte.
            ms.Position = 0;
            if(skipZLibHeaderIfFound)
            {
                // A leading 0x0A or 0x0D is skipped before the two header bytes are checked.
                byte testByte = (byte) ms.ReadByte();
                int shift = 0;
                if((testByte == 0x0A)|| (testByte == 0x0D))
                {
                    testByte = (byte) ms.ReadByte();
                    shift = 1;
                }
                byte secondTestByte = (byte) ms.ReadByte();
                // When one of these pairs matches, the position stays after them and the two-byte
                // header is skipped. Otherwise the stream rewinds to just past the optional
                // line-end byte.
                if(((testByte != 0x78) || (secondTestByte != 0x01)) &&
                   ((testByte != 0x78) || (secondTestByte != 0x5E)) &&
                   ((testByte != 0x78) || (secondTestByte != 0x9C)) &&
                   ((testByte != 0x78) || (secondTestByte != 0xDA)) &&
                   ((testByte != 0x48) || (secondTestByte != 0x89)) &&
                   ((testByte != 0x68) || (secondTestByte != 0xDE)))
                {
                    //Not sure whether all 6 of these are real, just fail gracefully if we are wrong
                    ms.Position = shift;
                }
            }
            byte[] res = decompress(ms, messages);
            ms.Dispose();
            return res;
        }

        /**
		 * Takes any stream and returns the whole byte content of the stream as a byte array
		 * 
		 * @param stream
		 *            the stream for reading
		 * @return the content of the stream as a byte array
		 * @throws IOException
		 */
        public static byte[] readAllBytesFromStream(Stream stream, List<String> messages)
        {
            //Not obviously slow with test data @ 1024, 512, 2048. But these may be insufficient.
            const int CHUNK_SIZE = 2048;
            //Marginally slower initially
            int initialStreamSize = 4096;
            // Length is used only to size the buffer. Streams without a length keep the 4096
            // default.
            try
            {
                if(stream.Length > int.MaxValue)
                {
                    //If this gets removed there will be massive memory usage spikes if anything 
                    //calls this with a very large stream, though it wouldn't be luanching 
                    //unless a stream container wasn't detecting a wildly incorrect length.
                    //Which probably indicates a big problem elsewhere...
                    throw new System.Exception("Aborting on incredibly long stream read requested:  " + stream.Length + "bytes");
                }
                initialStreamSize = (int)stream.Length;
            } catch (System.NotSupportedException)
            {
                //Swallow, plenty of valid use cases where length isn't available.
            }
            // The initial capacity is only a hint; MemoryStream grows as needed.
            MemoryStream tmpstream = new MemoryStream(initialStreamSize);
            int actualSize = 0;
            try
            {
                while (true)
                {
                    // The buffer is four times larger than each read request; only CHUNK_SIZE
                    // bytes are filled per loop.
                    byte[] read = new byte[CHUNK_SIZE * 4];
                    int readBytes = stream.Read(read, 0, CHUNK_SIZE);
                    // Zero bytes read means end of stream.
                    if (readBytes == 0)
                    {
                        break;
                    }
                    // Bytes written before any exception are kept, so a corrupt stream returns a
                    // partial result.
                    tmpstream.Write(read, 0, readBytes);
                    actualSize += readBytes;
                }
            } catch(System.Exception e)
            {
                //Well, this is super bad form, but there are cases where we really want to just keep going and get as much as we can
                //If this works, it's a nice optimization for modern files and the read will just stop at the end of the data.
                //However, there are cases where we want to continue.  One of them is streams lacking flushes, which can give us the 
                //chronology of a malware process and help identify C2s - whether we are successful or not.
                if(messages != null)
                {
                    // The error is recorded only when messages is not null; otherwise it is
                    // swallowed silently.
                    messages.Add("Unable to finish decompressing this stream due to [" + e.Message + "]; will return " + actualSize + " bytes of data retrieved thus far.");
                }
            }
            byte[] result = tmpstream.ToArray();
            tmpstream.Dispose();
            return result;
        }
    }
}

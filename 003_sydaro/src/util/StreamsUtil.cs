/*
 * Checks a stream against read or write needs, and reads everything from its current position in
 * BLOCK_SIZE pieces into a new or given array. Both readAllBytes overloads call checkStream first
 * and throw on any state other than OK. They then size the read from Length minus Position, so the
 * stream must support both. readFully loops because one Read call may return fewer bytes than
 * asked.
 */
using System.IO;
using sydaro.enumerations.Streams;
using System;


namespace sydaro.util {
    public static class StreamsUtil {
        public const int MAX_SLURP = int.MaxValue;
        public const int BLOCK_SIZE = 4096;

        /// <summary>
        /// Returns the first check that fails; READ and WRITE may be combined as flags, and the
        /// read checks run first. A readable stream that is empty or already at its end fails, so
        /// readAllBytes throws there rather than returning nothing.
        /// </summary>
        public static STATE checkStream(Stream stream, MODE mode) {
            var result = STATE.OK;
            if (stream == null) {
                return STATE.ERROR_NULL;
            }
            if ((mode & MODE.READ) == MODE.READ) {
                if (!stream.CanRead) {
                    return STATE.ERROR_WRITE_ONLY;
                }
                if (stream.Length == 0) {
                    return STATE.ERROR_EMPTY;
                }

                if (stream.Position >= stream.Length) {
                    return STATE.ERROR_AT_EOS;
                }
            }
            if ((mode & MODE.WRITE) == MODE.WRITE) {
                if (!stream.CanWrite) {
                    return STATE.ERROR_READ_ONLY;
                }
            }
            return result;
        }

        /// <summary>
        /// Skips null entries and ignores any exception from Close, so one failing stream does not
        /// stop the rest from being closed.
        /// </summary>
        public static void safeClose(params Stream[] streams) {
            foreach (var stream in streams) {
                if (stream != null) {
                    try {
                        stream.Close();
                    }
                    catch (Exception) {                       
                    }
                }                
            }
        }

        /// <summary>
        /// Reads until count bytes are in buffer or the stream ends, and returns how many were read.
        /// </summary>
        internal static int readFully(Stream stream, byte[] buffer, int offset, int count) {
            var total = 0;
            int read;
            while (total < count && (read = stream.Read(buffer, offset + total, count - total)) > 0) {
                total += read;
            }
            return total;
        }

        /// <summary>
        /// Copies from the current position to the end of the stream into target, starting at
        /// offset, so target needs room for offset plus that count. For example, 10000 bytes left
        /// are read as two 4096-byte blocks and then 1808 bytes.
        /// </summary>
        public static void readAllBytes(Stream stream, byte[] target, long offset, out STATE state) {
            state = checkStream(stream, MODE.READ);
            if (state != STATE.OK) {
                throw new Exception("Error on stream:  " + state);
            }
            if (stream.Length > MAX_SLURP) {
                throw new Exception("Will not slurp stream larger than " + MAX_SLURP);
            }
            if (offset > MAX_SLURP) {
                throw new Exception("Will not read from offset larger than " + MAX_SLURP);
            }
            // The MAX_SLURP check above keeps this value within int range.
            var remainingBytes = (int) (stream.Length - stream.Position);
            var fullChunks = remainingBytes/BLOCK_SIZE;
            var partialBytes = remainingBytes%BLOCK_SIZE;
            for (var i = 0; i < fullChunks; i++) {
                readFully(stream, target, (int) offset, BLOCK_SIZE);
                offset += BLOCK_SIZE;
            }
            readFully(stream, target, (int) offset, partialBytes);
        }


        public static byte[] readAllBytes(Stream stream) {
            var state = checkStream(stream, MODE.READ);
            if (state != STATE.OK) {
                throw new Exception("Error on stream:  " + state);
            }
            if (stream.Length > MAX_SLURP) {
                throw new Exception("Will not slurp stream larger than " + MAX_SLURP);
            }
            var remainingBytes = (int) (stream.Length - stream.Position);
            // Sized to the bytes after the current position, which fill it from index 0.
            var result = new byte[remainingBytes];
            var fullChunks = remainingBytes/BLOCK_SIZE;
            var partialBytes = remainingBytes%BLOCK_SIZE;
            var offset = 0;
            for (var i = 0; i < fullChunks; i++) {
                readFully(stream, result, offset, BLOCK_SIZE);
                offset += BLOCK_SIZE;
            }
            readFully(stream, result, offset, partialBytes);
            return result;
        }
    }
}

/*
 * Wraps a readable, seekable stream by copying at most its first 4096 bytes into a read-only
 * in-memory buffer, then serves positioned byte and little-endian integer reads from that copy
 * through one BinaryReader. The constructor records the source's full length as FileLength; the
 * source itself is not kept and is left at position 0. Dispose closes the reader and buffer and
 * nulls both, so the Can* properties then report false.
 */
using System;
using System.IO;
using sydaro.util;

namespace Sydaro.CommonUtils.CanProcess {
    public class CanProcessStream : ICanProcessStream, IDisposable {
        private BinaryReader _BinaryReader;
        private MemoryStream _MemoryStream;

        public CanProcessStream(Stream stream) {
            if (!stream.CanRead) {
                throw new IOException("Stream is not Readable");
            }
            if (!stream.CanSeek) {
                throw new IOException("Stream is not Seekable");
            }

            // Taken from the source, so for a 10000-byte stream FileLength is 10000 while
            // StreamLength is 4096.
            FileLength = stream.Length;

            _MemoryStream = CloneToSmallMemoryStream(stream);
            _BinaryReader = new BinaryReader(_MemoryStream);
        }

        public static MemoryStream CloneToSmallMemoryStream(Stream s) {
            return CloneToSmallMemoryStream(s, 4096);
        }

        public static MemoryStream CloneToSmallMemoryStream(Stream s, long reqLen) {
            long length = s.Length;
            byte[] content = null;
            // The buffer is the smaller of the two: length 10000 with reqLen 4096 gives 4096
            // bytes, and length 100 gives 100.
            if (length < reqLen) {
                content = new byte[length];
            } else {
                content = new byte[reqLen];
            }
            int bytesRead = 0;
            // An empty stream yields a zero-length buffer, skips the read, and passes the check
            // below with 0 == 0.
            if(content.Length != 0){
                // The prefix is the start of the stream, whatever its position, and it is read
                // until full, however many bytes each Read returns.
                s.Position = 0;
                bytesRead = StreamsUtil.readFully(s, content, 0, content.Length);
            }

            // Reached when the stream ends before the length it reported.
            if (bytesRead < content.Length) {
                throw new IOException("Unable to read " + content.Length + " bytes from stream");
            }

            // Resets the source to the start, whatever position the caller had before.
            s.Position = 0;
            return new MemoryStream(content, writable: false);
        }

        public long Position
        {
            get
            {
                return _MemoryStream.Position;
            }
            set
            {
                _MemoryStream.Position = value;
            } 
        }

        public long Seek(long offset, SeekOrigin origin) {
            return _MemoryStream.Seek(offset, origin);
        }

        public long StreamLength
        {
            get
            {
                return this._MemoryStream.Length;
            }
        }
        public long FileLength { get; }

        public bool CanSeek => _MemoryStream?.CanSeek ?? false;

        public bool CanRead => _MemoryStream?.CanRead ?? false;

        public bool CanWrite => false;

        /// <summary>
        /// Reads stop at the end of the copied prefix and never reach the source stream.
        /// </summary>
        public long Read(byte[] bytes, int offset, int length)
        { 
            return _BinaryReader.Read(bytes, offset, length);
        }

        public byte ReadByte()
        {
            return this._BinaryReader.ReadByte();
        }

        /// <summary>
        /// BinaryReader throws EndOfStreamException when fewer than eight bytes remain in the
        /// prefix.
        /// </summary>
        public UInt64 ReadUInt64()
        {
            return this._BinaryReader.ReadUInt64();
        }

        public Int64 ReadInt64()
        {
            return this._BinaryReader.ReadInt64();
        }

        public UInt32 ReadUInt32()
        {
            return this._BinaryReader.ReadUInt32();
        }

        public Int32 ReadInt32()
        {
            return this._BinaryReader.ReadInt32();
        }

        public UInt16 ReadUInt16()
        {
            return this._BinaryReader.ReadUInt16();
        }

        public Int16 ReadInt16()
        {
            return this._BinaryReader.ReadInt16();
        }

        //IDispoable Interface
        public void Dispose()
        {
            _BinaryReader?.Close();
            _BinaryReader = null;

            _MemoryStream?.Dispose();
            _MemoryStream = null;
        }

    }
}

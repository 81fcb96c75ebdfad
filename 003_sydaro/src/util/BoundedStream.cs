/*
 * Read-only window of a given length over another stream starting at a given offset. Position and
 * Seek translate between window and inner offsets, and reads are capped at the window's end. The
 * window shares the inner stream's position, so moving one moves the other. SetLength and Write
 * throw NotImplementedException.
 */
using System;
using System.IO;

namespace sydaro.util
{
    public class BoundedStream : Stream
    {
        private readonly Stream _s;
        private readonly long _start;
        private readonly long _length;

        /// <summary>
        /// The inner stream is not moved here; reads start from its current position, so set
        /// Position to 0 first to begin at the window start.
        /// </summary>
        public BoundedStream(Stream stream, long start, long length)
        {
            this._s = stream;
            this._start = start;
            this._length = length;
        }

        public override bool CanRead
        {
            get
            {
                return _s.CanRead;
            }
        }

        public override bool CanSeek
        {
            get { return _s.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return _s.CanWrite; }
        }

        public override long Length
        {
            get { return _length; }
        }

        public override long Position
        {
            get
            {
                // E.g. start 100 and inner position 120 give 20.
                return _s.Position - _start;
            }
            set
            {
                // Setting 0 puts the inner stream at start.
                _s.Position = value + _start;
            }
        }

        public override void Flush()
        {
            _s.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Caps the read at the window end, e.g. start 100, length 50 and inner position 140
            // allow 10 bytes. A position past the end allows none.
            return _s.Read(buffer, offset, (int)Math.Max(0, Math.Min(count, _start + Length - _s.Position)));
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Return values are window-relative positions, as Position gives.
            switch (origin)
            {
                case SeekOrigin.Begin:
                    return _s.Seek(offset + _start, SeekOrigin.Begin) - _start;
                case SeekOrigin.End:
                    // Turns a window-end offset into an inner-end offset. With inner length 500,
                    // start 100 and length 50, offset -10 becomes -360 from the inner end, which
                    // is inner 140 and window 40.
                    return _s.Seek(offset - (_s.Length - _start - Length), SeekOrigin.End) - _start;
                case SeekOrigin.Current:
                    // A relative move needs no translation; only the returned position is shifted.
                    return _s.Seek(offset, SeekOrigin.Current) - _start;
                default:
                    return _s.Seek(offset, origin);
            }
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }
    }
}

namespace sydaro.util.detector.model
{
    public class ShockwaveVO : DetectionVO
    {
        public byte version;
        public uint uncompressedLength;

        // Notes on compression features

        // version tends to match up (optimizer said)
        public bool xInvalidVersionForSubtype;
        
        // version tends to match up (optimizer said)
        public bool xSuspiciousVersion;

        // uncompressed length tends to == SWF length (optimizer said)
        public bool xHeaderLengthExceedsDataLength;

        // this could be a thing (optimizer said)
        public bool xUncompressedLengthTooDamnHigh;

        // this could be a thing (optimizer said)
        public bool xOffsetTooDamnHigh;
        
        // features for compressed streams inside the shockwave file
        public ZLibVO xZLib;

        public ShockwaveVO(SUBTYPE subType, long offsetInStream) : base(TYPE.SHOCKWAVE, offsetInStream)
        {
            xSubtype = subType.ToString();
        }

        /// <summary>
        /// Layout: 3 magic bytes, 1 version byte, then a little-endian 32-bit uncompressed length.
        /// This always returns 8, and the caller must ensure 8 bytes are available.
        /// </summary>
        public override int readAlreadyTyped(byte[] data, int startAt)
        {
            var offset = 0;
            startAt += 3; // magic
            offset += 3;

            version = data[startAt];
            offset++;

            // Reads from startAt + 1, the byte after the version.
            uncompressedLength = INFByteReader.asDWordToUIn32_LE(data, startAt + 1);
            offset += 4; // skip x, 4 bytes

            return offset;
        }
    }
}

namespace sydaro.util.detector.model
{
    public abstract class DetectionVO
    {
        public enum TYPE { SHOCKWAVE }
        public enum SUBTYPE { UNKNOWN, CWS, FWS, ZWS };
        public string xType;
        public string xSubtype;

        // offset where the detection was triggered
        // WARNING: this may not be the beginning of the data considered an SWF due to zlib behaviour
        public long xOffset;

        /// <summary>
        /// Parses header fields starting at the detection offset and returns the number of bytes
        /// consumed.
        /// </summary>
        public abstract int readAlreadyTyped(byte[] data, int startAt);

        public DetectionVO(TYPE type, long offsetInStream)
        {
            xType = type.ToString();
            xOffset = offsetInStream;
        }
    }
}

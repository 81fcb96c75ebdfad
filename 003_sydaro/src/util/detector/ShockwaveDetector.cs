/*
 * Scans a byte range for the three-byte SWF signatures and builds a ShockwaveVO at each hit from
 * the version byte and four-byte length that follow. It flags header values that look wrong for
 * the subtype. For CWS hits it also attaches a ZLibVO built over the bytes after the eight-byte
 * header. Every position is tried in turn, so results come in offset order and may overlap.
 */
using System;
using System.Collections.Generic;
using sydaro.util.detector.model;

namespace sydaro.util.detector
{
    public class ShockwaveDetector
    {
        //NOTE:  FWS is for uncompressed content, ZWS is for LZMA compression, CWS is for ZLib compression

        public const int MIN_HEADER_LENGTH = 8;
        /// <summary>
        /// Lowest version byte accepted for each subtype by computeXFeatures; versions above
        /// MAX_REASONABLE_VERSION are flagged as suspicious for any subtype.
        /// </summary>
        public const byte MIN_FWS_VERSION = 0x01;
        public const byte MIN_CWS_VERSION = 0x06;
        public const byte MIN_ZWS_VERSION = 0x0D;
        public const byte MAX_REASONABLE_VERSION = 0x7F;

        public static readonly byte[] MAGIC_SHOCKWAVE_CWS = { 0x43, 0x57, 0x53 };
        public static readonly byte[] MAGIC_SHOCKWAVE_FWS = { 0x46, 0x57, 0x53 };
        public static readonly byte[] MAGIC_SHOCKWAVE_ZWS = { 0x5A, 0x57, 0x53 };

        //used to speed up processing
        public const byte FIRST_CWS = 0x43;
        public const byte FIRST_FWS = 0x46;
        public const byte FIRST_ZWS = 0x5A;
        public const byte SECOND_SWF = 0x57;
        public const byte THIRD_SWF = 0x53;
        /// <summary>
        /// Every signature first byte has both 0x42 bits set and neither 0xA0 bit, so bytes failing
        /// either test are skipped before the switch.
        /// </summary>
        public const byte MASK_SWFBITS_ON = 0x42;
        public const byte MASK_SWFBITS_OFF = 0xA0;


        public static List<ShockwaveVO> scanBytesForSWF(byte[] data, int startAt, int stopAt)
        {
            if (data == null)
                throw new Exception("scanBytesForSWF received null data");


            // The caller must also keep stopAt within data.Length, since the loop and the header
            // read index up to stopAt - 2 without checking the array bound.
            if (data.Length < MIN_HEADER_LENGTH || startAt > data.Length || stopAt < startAt)
            {
                String paramDesc = String.Format("LEN:  {0}, Start:  {1}, Stop:  {2}", data.Length, startAt, stopAt);
                throw new Exception("Bad params for scanBytesForSWF:  " + paramDesc);
            }
            var retval = new List<ShockwaveVO>();

            //a header is the magic, a version byte and a dword, so minimum is 8
            var lastStopAt = stopAt - MIN_HEADER_LENGTH;
            // With stopAt 20 the last start tried is 11, so each header's eight bytes end before
            // stopAt.
            for (var i = startAt; i < lastStopAt; i++)
            {
                var firstByte = data[i];

                if ((firstByte & MASK_SWFBITS_ON) != MASK_SWFBITS_ON || (firstByte & MASK_SWFBITS_OFF) == MASK_SWFBITS_OFF)
                    continue;

                var subType = DetectionVO.SUBTYPE.UNKNOWN;
                switch (firstByte)
                {
                    case FIRST_CWS: subType = DetectionVO.SUBTYPE.CWS; break;
                    case FIRST_FWS: subType = DetectionVO.SUBTYPE.FWS; break;
                    case FIRST_ZWS: subType = DetectionVO.SUBTYPE.ZWS; break;
                    default: continue;
                }

                if (data[i + 1] != SECOND_SWF || data[i + 2] != THIRD_SWF)
                    continue;

                var detectionVO = new ShockwaveVO(subType, i);
                detectionVO.readAlreadyTyped(data, i);
                computeXFeatures(detectionVO, data);

                retval.Add(detectionVO);
            }
            return retval;
        }

        public static void computeXFeatures(ShockwaveVO swfVO, byte[] data)
        {
            // Subtypes are compared by enum name, because xSubtype stores the name as a string.
            if (swfVO.xSubtype.Equals(DetectionVO.SUBTYPE.FWS.ToString()))
            {
                if (swfVO.version < MIN_FWS_VERSION)
                    swfVO.xInvalidVersionForSubtype = true;

                // Compares the declared length with the whole buffer, not with the bytes left
                // after the hit.
                if (swfVO.uncompressedLength > data.Length)
                    swfVO.xHeaderLengthExceedsDataLength = true;
            }
            else if (swfVO.xSubtype.Equals(DetectionVO.SUBTYPE.CWS.ToString()))
            {
                if (swfVO.version < MIN_CWS_VERSION)
                    swfVO.xInvalidVersionForSubtype = true;

                if (swfVO.uncompressedLength > int.MaxValue)
                    swfVO.xUncompressedLengthTooDamnHigh = true;

                if (swfVO.xOffset > int.MaxValue)
                    swfVO.xOffsetTooDamnHigh = true;

                // ZLibVO is built only when the declared length fits in an int.
                if (!swfVO.xUncompressedLengthTooDamnHigh)
                {
                    var zlibVO = new ZLibVO(data, (int)swfVO.xOffset + MIN_HEADER_LENGTH, false); // offset to skip magic and size in header
                    zlibVO.computeXFeatures();
                    swfVO.xZLib = zlibVO;
                }
            }
            else if (swfVO.xSubtype.Equals(DetectionVO.SUBTYPE.ZWS.ToString()) && swfVO.version < MIN_ZWS_VERSION)
                swfVO.xInvalidVersionForSubtype = true;

            // Applies to every subtype, including hits already flagged above.
            if (swfVO.version > MAX_REASONABLE_VERSION)
                swfVO.xSuspiciousVersion = true;
        }
    }
}

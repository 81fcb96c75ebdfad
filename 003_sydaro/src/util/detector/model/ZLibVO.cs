using System;
using System.IO;

namespace sydaro.util.detector.model
{
    /// <summary>
    /// Splits a two-byte zlib header (CMF, FLG) into fields, and computeXFeatures then derives the
    /// x values. For example, 0x78 0x9C gives CM 8 (DEFLATE), CINFO 7 and so a window of 2^15 =
    /// 32768. It also gives (256*120+156) % 31 = 0, so the check passes, with FDICT 0 and FLEVEL 2
    /// (DEFAULT).
    /// </summary>
    public class ZLibVO
    {
        //see http://www.w3.org/TR/PNG-Compression.html
        //see http://tools.ietf.org/html/rfc1950

        public const int ZLIB_HEADER_LEN = 2;

        //CMF masks
        public const byte MASK_CFM_CM =   0b00001111;
        public const byte MASK_CFM_CI =   0b11110000;

        //FLG mask (CMF and FLG make the ZLIB "header")
        public const byte MASK_FLG_FCHECK =  0b00011111;
        public const byte MASK_FLG_FDICT =   0b00100000;
        public const byte MASK_FLG_FLEVEL =  0b11000000;

        //members
        public byte cmf; //compression method and flags
        public byte flg; //Preset dictionary FLag, FLag chECK

        public byte compressionMethod; //CMF & 15 (0b00001111)
        public byte compressionInfo; //(CMF>>4) & 15 (0b11110000)

        public byte fCheck; // FLG & 31
        public byte fDict; // (FLG >> 5) & 1
        public byte fLevel; //(FLG >> 6) & 3

        public String xCompressionMethod;
        public bool xCompressionMethodInvalid = false; //set to TRUE if not an allowable enum value

        public int xLZ77WindowSize;
        public bool xLZ77WindowSizeInvalid = false; //set to TRUE if offset >=32K

        public bool xFCheckInvalid = false; //set to TRUE if mod(flg,31) != zero:  MOD(CMF<<8 + FLG, 31)=0
                                            //(256 * CMF + FLG) % 31)=0;

        public bool xPresetDIctionary = false; //set to true if fDICT is 1

        public String xCompressionLevel;
        public bool xCompressionLevelInvalid = false; //set to TRUE if not an allowable enum value.

        public enum COMPRESSION_LEVEL
        {
            UNKNOWN = -1,
            FASTEST = 0, //0
            FAST = 1, //1
            DEFAULT = 2, //2
            MAXIMUM = 3 //3
        };

        public enum COMPRESSION_METHOD
        {
            UNKNOWN = -1,
            DEFLATE = 8,
            RESERVED = 15
            //CM = 8 denotes the "deflate" compression method with a window size of up to 32K. 
            //This is the method used by gzip and PNG.  CM =15 is reserved.
        };

        //constructor
        public ZLibVO(byte[] compressedDataWithHeader, int startAt, bool skipHeader)
        {
            MemoryStream ms = new MemoryStream(compressedDataWithHeader, false);
            ms.Seek(startAt, SeekOrigin.Begin);
            if (!skipHeader)
            {
                // Reads at startAt. Past the end, ReadByte returns -1, which the cast turns into
                // 255.
                cmf = (byte)ms.ReadByte();
                flg = (byte)ms.ReadByte();
                compressionMethod = (byte)(cmf & MASK_CFM_CM);
                compressionInfo = (byte)((cmf & MASK_CFM_CI) >> 4);
                fCheck = (byte)(flg & MASK_FLG_FCHECK);
                fDict = (byte)((flg & MASK_FLG_FDICT) >> 5);
                fLevel = (byte)((flg & MASK_FLG_FLEVEL) >> 6);
            }
            else
            {
                // With skipHeader set, every header field stays 0.
                ms.Seek(ZLIB_HEADER_LEN, SeekOrigin.Current);
            }
            ms.Dispose();
        }


        public void computeXFeatures()
        {
            //setup features
            xCompressionMethod = COMPRESSION_METHOD.UNKNOWN.ToString();
            // Only 8 and 15 are named; any other 4-bit method is flagged invalid.
            if (Enum.IsDefined(typeof(COMPRESSION_METHOD), (int)compressionMethod))
            {
                xCompressionMethod = ((COMPRESSION_METHOD)compressionMethod).ToString();
            }
            else
            {
                xCompressionMethodInvalid = true;
            }

            if (xCompressionMethod.Equals(COMPRESSION_METHOD.DEFLATE.ToString()))
            {
                // The window is 2^(CINFO+8): CINFO 0 gives 256 and 7 gives 32768. Values above 7
                // are flagged but still computed; for example, 8 gives 65536.
                xLZ77WindowSize = (int)Math.Pow(2, compressionInfo + 8);
                if (compressionInfo > 7)
                {
                    xLZ77WindowSizeInvalid = true;
                }
            }

            //xFCheckInvalid
            //zlib specified calculation
            if (((256 * cmf + flg) % 31) != 0)
            {
                xFCheckInvalid = true;
            }

            if (fDict == 1)
            {
                xPresetDIctionary = true;
            }

            xCompressionLevel = COMPRESSION_LEVEL.UNKNOWN.ToString();
            // fLevel is two bits, so it always maps to a named level.
            if (Enum.IsDefined(typeof(COMPRESSION_LEVEL), (int)fLevel))
            {
                xCompressionLevel = ((COMPRESSION_LEVEL)fLevel).ToString();
            }
            else
            {
                xCompressionLevelInvalid = true;
            }

        }


    }
}

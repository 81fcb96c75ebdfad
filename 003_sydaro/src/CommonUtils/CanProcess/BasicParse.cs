using System;
using System.IO;
using Sydaro.CommonUtils.CanProcess;
using sydaro.enumerations;
using sydaro.model;
using sydaro.util;

namespace Sydaro.CommonUtils.CanProcess
{
    /// <summary>
    /// Static header probes that each decide from the first bytes of a stream whether a parser can
    /// take the file, returning a CanProcessResult and the matching FileType.PARSER through an out
    /// parameter.
    /// </summary>
    public static class BasicParse
    {
        /// <summary>
        /// Shorthand for the full result: the file can be parsed, scored and explained.
        /// </summary>
        private const CanProcessResult Everything = CanProcessResult.CanParse | CanProcessResult.CanScore | CanProcessResult.CanExplain;
        private const CanProcessResult Nothing = CanProcessResult.None;

        /// <summary>
        /// This should be the highest version minimum, but the original 
        /// code was written with << 4 which makes it much lower.
        /// </summary>
        public const uint VER_JAVA_MIN = 0x2b;

        public static readonly byte[] MAGIC_OLE_HEAD = new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
        public static readonly byte[] MAGIC_PK_HEAD = new byte[] { 0x50, 0x4B, 0x03, 0x04 };
        public static readonly byte[] MAGIC_PDF_HEAD = new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D };
        /// <summary>
        /// Declared beside the PDF header constants but never read by any probe in this class.
        /// </summary>
        public static readonly byte PDF_VERBOTEN = 0x88;
        /// <summary>
        /// Caps how many leading bytes the PDF probe scans for the header, so a large file costs at
        /// most 1024 bytes of reading.
        /// </summary>
        private const int LIM_PDF_READ = 1024;
        /// <summary>
        /// A file of 58 bytes or fewer is rejected without reading, because limread must be
        /// strictly greater than this value.
        /// </summary>
        private const int MIN_PDF_SIZE = 58;

        /// <summary>
        /// Kept for callers that do not need the detected parser type; it forwards to the
        /// two-argument overload and throws the type away.
        /// </summary>
        [Obsolete("Please migrate code to CanProcessAsPDF( ICanProcessStream, out FileType.PARSER )")]
        public static CanProcessResult CanProcessAsPDF(ICanProcessStream stream)
        {
            FileType.PARSER ftp;
            return CanProcessAsPDF(stream, out ftp);
        }

        [Obsolete("Please migrate code to CanProcessAsPE( ICanProcessStream, out FileType.PARSER )")]
        public static CanProcessResult CanProcessAsPE(ICanProcessStream stream)
        {
            FileType.PARSER ftp;
            return CanProcessAsPE(stream, out ftp);
        }

        [Obsolete("Please migrate code to CanProcessAsMO( ICanProcessStream, out FileType.PARSER )")]
        public static CanProcessResult CanProcessAsMO(ICanProcessStream stream)
        {
            FileType.PARSER ftp;
            return CanProcessAsMO(stream, out ftp);
        }

        [Obsolete("Please migrate code to CanProcessAsOLE( ICanProcessStream, out FileType.PARSER )")]
        public static CanProcessResult CanProcessAsOLE(ICanProcessStream stream)
        {
            FileType.PARSER ftp;
            return CanProcessAsOLE(stream, out ftp);
        }

        public static CanProcessResult CanProcessAsPDF( ICanProcessStream stream, out FileType.PARSER fileType )
        {
            // Resets to the start because the magic scan assumes the buffer lines up with offset 0
            // of the file.
            stream.Position = 0; //extra wonderful safety seek

            bool bValid = false;

            fileType = FileType.PARSER.PARSER_UNKNOWN;

            try
            {
                //not sure size of pdfs yet
                int limread = (stream.StreamLength > LIM_PDF_READ) ? LIM_PDF_READ : (int)stream.StreamLength;

                // For example, a 40-byte stream gives limread 40, fails this test and returns None
                // with the type still PARSER_UNKNOWN.
                if (limread > MIN_PDF_SIZE)
                {
                    byte[] pdfbytes = new byte[limread];
                    // The first read fills only the opening five bytes; the rest of the buffer
                    // stays zero, so a match here means the header sits at offset 0.
                    stream.Read(pdfbytes, 0, MAGIC_PDF_HEAD.Length);
                    if (ByteUtils.findBytesInBytes(pdfbytes, MAGIC_PDF_HEAD) != -1)
                    {
                        bValid = true;
                    }
                    else
                    {
                        // Fills the remainder of the buffer so the header can also be found
                        // anywhere inside the first limread bytes, e.g. after leading junk.
                        stream.Read(pdfbytes, MAGIC_PDF_HEAD.Length, limread - MAGIC_PDF_HEAD.Length);
                        if (ByteUtils.findBytesInBytes(pdfbytes, MAGIC_PDF_HEAD) != -1)
                        {
                            bValid = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Always rewinds, even after an exception, so the next probe or parser starts at
                // offset 0.
                stream.Position = 0;
            } 

            if (bValid)
                fileType = FileType.PARSER.PARSER_PDF;

            if ( ! bValid)
                return CanProcessResult.None; //all bad
            else
                return Everything;
        }

        /// <summary>
        /// Unlike the PDF, Mach-O and PE probes, this does not seek to 0 first; it compares the
        /// eight bytes at the current position and then restores that position.
        /// </summary>
        public static CanProcessResult CanProcessAsOLE( ICanProcessStream stream, out FileType.PARSER fileType )
        {
            CanProcessResult cpr = CanProcessResult.None;
            fileType = FileType.PARSER.PARSER_UNKNOWN;

            long startPos = stream.Position;

            //look for magic number
            var buffer = new byte[8];
            // The return value is ignored, so on a short stream the unread tail of the buffer
            // stays zero and the compare simply fails.
            stream.Read( buffer, 0, 8 );

            if (ByteUtils.byteArrayCompare(buffer, MAGIC_OLE_HEAD))
            {
                cpr = Everything;
                fileType = FileType.PARSER.PARSER_OLE;
            }

            // reset stream to initial position
            stream.Position = startPos;

            return cpr;
        }

        /// <summary>
        /// Only the four-byte PK local-file header is checked, so any ZIP-style archive is reported
        /// as PARSER_OOXML. Like the OLE probe, it reads at the current position and restores it.
        /// </summary>
        public static CanProcessResult CanProcessAsOOXML( ICanProcessStream stream, out FileType.PARSER fileType )
        {
            fileType = FileType.PARSER.PARSER_UNKNOWN;
            CanProcessResult cpr = CanProcessResult.None;

            long startPos = stream.Position;

            //look for magic number
            byte[] buffer = new byte[4];
            stream.Read( buffer, 0, 4 );

            if (ByteUtils.byteArrayCompare(buffer, MAGIC_PK_HEAD))
            {
                cpr = Everything;
                fileType = FileType.PARSER.PARSER_OOXML;
            }

            // reset stream to initial position
            stream.Position = startPos;

            return cpr;
        }


        /// <summary>
        /// this looks for one of 6 possible headers. Four are for MACHO
        /// (with issues) and two for MACHOFAT binaries.
        /// </summary>
        public static CanProcessResult CanProcessAsMO( ICanProcessStream stream, out FileType.PARSER fileType )
        {
            fileType = FileType.PARSER.PARSER_UNKNOWN;

            CanProcessResult cpr = CanProcessResult.None;
            // Eight bytes hold the four-byte magic plus the four bytes of version data that the
            // CAFEBABE branch reads.
            if (stream.FileLength < 8) //8 is lowest size, but will likely fail   
                return cpr;             // to parse as is unlikely to have a Command

            stream.Position = 0;
            try
            {
                byte[] bytes = new byte[4];
                stream.Read( bytes, 0, bytes.Length );
                // BitConverter uses machine byte order. On a little-endian host the file bytes CA
                // FE BA BE read as 0xBEBAFECA, which is why both orders of every magic are listed.
                uint magic = BitConverter.ToUInt32( bytes, 0 );
                if ( magic == 0xCAFEBABE || magic == 0xBEBAFECA || magic == 0xcefaedfe || magic == 0xcffaedfe
                    || magic == 0xfeedface || magic == 0xfeedfacf)
                {
                    cpr = Everything;
                    fileType = FileType.PARSER.PARSER_MACHO;

                    //need special checking for MACHOFAT, MACHOJAVA  
                    if ( magic == 0xCAFEBABE || magic == 0xBEBAFECA )
                    {
                        //possible Java CLASS file..lets check the version number
                        byte[] majorVersion = new byte[2];
                        //skip minor
                        stream.Seek( 2, SeekOrigin.Current );
                        //can blow up if someone passes us a really short file
                        stream.Read( majorVersion, 0, majorVersion.Length );
                        // Only the second byte of the big-endian major version is compared. For
                        // example, major version 52 (0x34) is at least 0x2B and is treated as a
                        // Java class, while a small value such as 2 stays a fat Mach-O.
                        if ( majorVersion[1] >= VER_JAVA_MIN )
                        {
                            // A Java class file is handed back with no flags, so no Mach-O
                            // processing is attempted, but the type is set to PARSER_MACHOJAVA so
                            // the caller can tell it apart.
                            cpr = CanProcessResult.None;
                            fileType = FileType.PARSER.PARSER_MACHOJAVA;
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                // Any read failure is swallowed and the stream is rewound; the result is whatever
                // cpr held when the exception occurred.
                stream.Position = 0;
            }

            return cpr;
        }

        /// <summary>
        /// Attempts to follow the general structure of a portable executable.
        /// Walks through the DOS Header and then jumps to the offset pointed
        /// to by the PE pointer (needs to exist). Accepts PE32 and PE32+
        /// optional headers and rejects a Subsystem value above 16.
        /// Known subsystems can be fully processed, all others can only be parsed.
        /// </summary>
        public static CanProcessResult CanProcessAsPE( ICanProcessStream stream, out FileType.PARSER fileType )
        {
            stream.Position = 0;
            fileType = FileType.PARSER.PARSER_UNKNOWN;
            try
            {
                // Files under 132 bytes are rejected before any header read.
                if (stream.StreamLength < 132)
                    return CanProcessResult.None;
                else if ( stream.ReadUInt16() != 0x5A4D ) //"MZ"
                    return CanProcessResult.None;

                //fast forward to the PE pointer
                stream.Position = 0x3C;
                // This is the DOS-header field at 0x3C that holds the file offset of the PE
                // signature.
                int peptr = stream.ReadInt32();

                //some anti correctness checks
                if ( peptr <= 0
                    || ( peptr & 3 ) != 0 //not divisible by 4
                    || peptr > stream.FileLength
                    || stream.FileLength - peptr < 26 )
                    return CanProcessResult.None;

                // For example, peptr 0x80 in a 1024-byte file passes the checks above: it is
                // positive, a multiple of 4, and leaves 944 bytes for the headers.
                stream.Position = peptr;
                if ( stream.ReadUInt32() != 0x4550 ) //"PE\0\0"
                    return CanProcessResult.None; //reject if not PE

                //skip the COFF file header (20 bytes)
                stream.Seek( 20, SeekOrigin.Current );

                // After the four-byte signature and the 20-byte COFF header, the stream sits on
                // the optional-header Magic.
                ushort Magic = stream.ReadUInt16();


                switch ( Magic )
                {
                    case 0x10B: //PE32
                    case 0x20B: //PE32+
                        //basic check worked, don't bother reading 64header as it doesn't give useful info

                        //move to Subsystem field within the optional header
                        stream.Seek( 66, SeekOrigin.Current );
                        // The 66-byte skip from the end of Magic lands on optional-header offset
                        // 68, which holds the Subsystem in both PE32 and PE32+.
                        ushort Subsystem = stream.ReadUInt16();
                        if ( Subsystem > 16 )
                            return CanProcessResult.None;

                        fileType = FileType.PARSER.PARSER_PE;

                        switch ( Subsystem )
                        {
                            case 1:
                            case 2:
                            case 3:
                            case 5:
                            case 7:
                            case 9:
                            case 16:
                                // Only these subsystem values get the full result; any other value
                                // from 0 to 16 is reported as CanParse only.
                                return Everything;
                            default:
                                //DotNet?
                                return CanProcessResult.CanParse;
                        }
                    default:
                        return CanProcessResult.None;
                }
            }
            catch (Exception)
            {
                //do nothing
            }
            finally
            {
                stream.Position = 0;
            }
            // Reached only when an exception was caught, because every path in the try returns.
            return CanProcessResult.None;
        }
    }
}

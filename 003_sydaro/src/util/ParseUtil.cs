/*
 * Reads up to one page from the stream's current position into raw and sniffs it for file types.
 * Signatures for OLE, OOXML and PDF are searched for at every offset in the bytes read, not only
 * at offset 0. Separately, the whole buffer is tested as text in UTF-8, UTF-16 LE and UTF-16 BE.
 * Each positive result is added to the returned FileFacts, along with the stream length and the
 * number of bytes read.
 */
using sydaro.enumerations;
using sydaro.sacci;
using System;
using System.IO;
using System.Linq;


namespace sydaro.util
{
    public static class ParseUtil
    {
        const int PAGE_SIZE = 4096;
        const int LIMIT_LEN_PDF = 1024;
        const int LIMIT_LEN_OLE = 0;
        const int LIMIT_LEN_PE = 0;
        const int LIMIT_LEN_MO = 0;
        const int MINIMUM_LEN_PDF = 67;
        const int PDF_SIG_LEN = 5;
        const int OLE_SIG_LEN = 8;
        const int OOXML_SIG_LEN = 8;

        public static FileFacts getFileFacts(Stream stream, byte[] raw)
        {
            FileFacts rc = new FileFacts();
            // Uses the stream's total length rather than the bytes left, and reading Length needs
            // a seekable stream. raw must hold at least this many bytes.
            int testedBytes = (int) Math.Min(stream.Length, PAGE_SIZE);
            rc.setFileLength(stream.Length);
            // The stream is read from its current position until the page is full or the stream
            // ends; only the bytes read are tested.
            testedBytes = StreamsUtil.readFully(stream, raw, 0, testedBytes);
            rc.setBytesRead(testedBytes);
            bool ascii = false;
            bool ole = true;
            bool oox = true;
            bool pdf = true;
            bool data = false;
            bool matchASCII = true;
            bool mspe = false;
            bool mso = false;
            bool mspdf = false;
            bool msoox = false;
            bool data85 = false;
            bool asciiOnly = false;
            // Fewer than 5 bytes cannot hold the PDF signature.
            if (testedBytes < PDF_SIG_LEN)
            {
                pdf = false;
            }
            for (int idx = 0; idx < testedBytes; idx++)
            {
                // The ascii and data flags are never set, so this exit happens only when ole, oox
                // and pdf are all false.
                if (!ascii && !ole && !oox && !pdf && !data)
                {
                    break;
                }
                // Each index is tried as a signature start until one matches. Once fewer than 8
                // bytes remain, the flag is cleared, e.g. with 100 bytes read the last start tried
                // is 92.
                if (ole && !mso)
                {

                    if (idx > testedBytes - OLE_SIG_LEN)
                    {
                        ole = false;
                    }
                    else if ((raw[idx] == 0xD0) && (raw[idx + 1] == 0xCF) && (raw[idx + 2] == 0x11) && (raw[idx + 3] == 0xE0) &&
                     (raw[idx + 4] == 0xA1) && (raw[idx + 5] == 0xB1) && (raw[idx + 6] == 0x1A) && (raw[idx + 7] == 0xE1))
                    {
                        mso = true;
                        ole = false;
                    }
                }
                if (oox && !msoox)
                {
                    // Same window rule as the OLE check, using the 8-byte OOXML signature.
                    if (idx > testedBytes - OOXML_SIG_LEN)
                    {
                        oox = false;
                    }
                    else if ((raw[idx] == 0x50) && (raw[idx + 1] == 0x4B) && (raw[idx + 2] == 0x03) && (raw[idx + 3] == 0x04) &&
                 (raw[idx + 4] == 0x14) && (raw[idx + 5] == 0x00) && (raw[idx + 6] == 0x06) && (raw[idx + 7] == 0x00))
                    {
                        msoox = true;
                        oox = false;
                    }
                }
                if (pdf && !mspdf)
                {
                    // The signature must start at least 67 bytes before the end of the data read,
                    // so one that starts in the last 66 bytes is not matched. With only 60 bytes
                    // read, the flag clears at index 0.
                    if (idx > testedBytes - MINIMUM_LEN_PDF)
                    {
                        pdf = false;
                    }
                    else if ((raw[idx] == 0x25) && (raw[idx + 1] == 0x50) && (raw[idx + 2] == 0x44) && (raw[idx + 3] == 0x46) && (raw[idx + 4] == 0x2D))
                    {
                        mspdf = true;
                        pdf = false;
                    }
                }
                // The text test decodes the whole buffer regardless of idx, so its result is the
                // same at every index. It repeats on each pass until one encoding matches, and
                // continue skips only the rest of the current pass.
                if (matchASCII)
                {
                    string chk = System.Text.Encoding.UTF8.GetString(raw, 0, testedBytes);
                    // Every character must be non-control, except vertical tab, tab, LF, CR and
                    // form feed.
                    if (chk.All((c) => (!Char.IsControl(c) || (c == 0x0B) || (c == '\t') || (c == '\n') || (c == '\r') || (c == '\t') || (c == 0x0C))))
                    {
                        // Strictly more than half must fall in space..127; for 9 characters, 9/2
                        // is 4, so 5 are needed.
                        if (chk.Count(c => ((c >= ' ') && (c <= 127))) > (chk.Length / 2))
                        {
                            matchASCII = false;
                            asciiOnly = true;
                            continue;
                        }
                    }
                    // Tried only if the UTF-8 test failed; the first encoding that passes decides.
                    chk = System.Text.Encoding.Unicode.GetString(raw, 0, testedBytes);
                    if (chk.All((c) => (!Char.IsControl(c) || (c == 0x0B) || (c == '\t') || (c == '\n') || (c == '\r') || (c == '\t') || (c == 0x0C))))
                    {
                        if (chk.Count(c => ((c >= ' ') && (c <= 127))) > (chk.Length / 2))
                        {
                            matchASCII = false;
                            asciiOnly = true;
                            continue;
                        }
                    }
                    chk = System.Text.Encoding.BigEndianUnicode.GetString(raw, 0, testedBytes);
                    if (chk.All((c) => (!Char.IsControl(c) || (c == 0x0B) || (c == '\t') || (c == '\n') || (c == '\r') || (c == '\t') || (c == 0x0C))))
                    {
                        if (chk.Count(c => ((c >= ' ') && (c <= 127))) > (chk.Length / 2))
                        {
                            matchASCII = false;
                            asciiOnly = true;
                        }
                    }
                }
            }
            // The flags are independent, so one file can get several types, e.g. ASCII text and
            // PDF together.
            if (mspe)
            {
                rc.addQualifiedType(FileType.PARSER.PARSER_PE);
            }
            if (mso)
            {
                rc.addQualifiedType(FileType.PARSER.PARSER_OLE);
            }
            if (msoox)
            {
                rc.addQualifiedType(FileType.PARSER.PARSER_OOXML);
            }
            if (mspdf)
            {
                rc.addQualifiedType(FileType.PARSER.PARSER_PDF);
            }
            if (data85)
            {
                rc.addQualifiedType(FileType.PARSER.ASCIISEVENFIVE);
            }
            if (asciiOnly)
            {
                rc.addQualifiedType(FileType.PARSER.ASCIITEXT);
            }
            return rc;
        }
    }
}

/*
 * Converts between raw bytes, .NET strings and an escaped text form. In that form, control
 * characters, characters from 127 up and a fixed set of punctuation become '~' followed by two hex
 * digits per byte. The stream readers take a BinaryReader and read a bounded number of bytes. They
 * decode those bytes with a numbered code page or a default, escape the text and return it in a
 * ResultBundle. The bundle also carries flags for nulls, default decoding and truncation, and, for
 * the 16-bit reader, an odd size.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using sydaro.model;
using sydaro.parsers.model;

namespace sydaro.util
{
    public static class StringUtil
    {
        /// <summary>
        /// Appends every value followed by the delimiter, then cuts the last delimiter off, so [1,
        /// 2] with "," gives "1,2" and an empty list gives "".
        /// </summary>
        public static String listLongToString(List<Int64> listLong, String delimitor)
        {
            var sb = new StringBuilder();
            foreach (var value in listLong)
            {
                sb.Append(value + "")
                    .Append(delimitor);
            }

            if (listLong.Count > 0)
                sb.Length -= delimitor.Length;

            return sb.ToString();
        }

        /// <summary>
        /// Reads the unicode string straight out of the stream until it finds a
        /// double null or goes past the maximum number of bytes it's allowed to read.
        /// This will NOT check the 2byte boundary.
        /// </summary>
        /// <param name="br"></param>
        /// <param name="readLimit"></param>
        /// <returns></returns>
        public static string readBinary16BitString(BinaryReader br, Int64 readLimit)
        {
            var retval = new StringBuilder();
            Int64 amountRead = 0;
            var readBytes = new byte[2];

            do
            {
                // At end of stream this returns fewer than two bytes, which ends the string.
                readBytes = br.ReadBytes(2);
                // With readLimit 6 the loop stops after the third pair, when amountRead 6 exceeds
                // 6 - 2, so at most six bytes are consumed; a limit below 2 still reads one pair,
                // because the test comes after the read.
                amountRead += 2;

                if (readBytes.Length < 2 || (readBytes[0] == 0x0 && readBytes[1] == 0x0))
                    break;

                // Appended as one UTF-16LE code unit, so the two halves of a surrogate pair join up.
                retval.Append((char) (readBytes[0] | (readBytes[1] << 8)));
            } while (amountRead <= readLimit - readBytes.Length);

            return retval.ToString();
        }

        public static List<string> infEscape(List<string> raws)
        {
            var escaped = new List<string>(raws.Count);
            foreach (var raw in raws)
                escaped.Add(infEscape(raw));
            return escaped;
        }

        public static string infEscape(string raw)
        {
            var retval = new StringBuilder();
            for (var i = 0; i < raw.Length; i++)
            {
                // Each UTF-16 code unit is tested on its own, so "a.b" becomes "a~2Eb" and a code
                // unit of 0x0100 becomes "~01~00".
                var chr = (int) raw[i];

                if (mustEscapeChar(chr))
                    retval.Append(hexEscape(chr));
                else
                    retval.Append(raw[i]);
            }

            return retval.ToString();
        }

        public static string infUnEscape(string escaped)
        {
            var retval = new StringBuilder();

            var pos = 0;
            while (pos < escaped.Length)
            {
                if (escaped[pos] != '~')
                {
                    retval.Append(escaped[pos++]);
                }
                else
                {
                    // Every '~' must be followed by two hex digits, or Substring throws when the
                    // string ends early and byte.Parse throws on non-hex text; each escape gives
                    // back one character from 0 to 255.
                    var b = byte.Parse(escaped.Substring(++pos, 2), NumberStyles.HexNumber);
                    retval.Append((char) b);
                    pos += 2;
                }
            }

            return retval.ToString();
        }

        /// <summary>
        /// '~' is in the set, so a literal tilde is always written as "~7E" and can't be taken for
        /// the start of an escape.
        /// </summary>
        public static bool mustEscapeChar(int charCode)
        {
            return charCode < 32 ||
                   charCode >= 127 ||
                   charCode == '$' ||
                   charCode == '"' ||
                   charCode == '.' ||
                   charCode == '\\' ||
                   charCode == '~' ||
                   charCode == '\'' ||
                   charCode == '=' ||
                   charCode == ','
                ;
        }

        /// <summary>
        /// Tests byte values, so every byte from 0x7F up becomes one escape such as "~FF", and the
        /// result has one character or escape per input byte.
        /// </summary>
        public static string renderBytes(byte[] bytes)
        {
            var sb = new StringBuilder();

            foreach (var b in bytes)
            {
                if (mustEscapeChar(b))
                    sb.Append(hexEscape(b));
                else
                    sb.Append((char) b);
            }

            return sb.ToString();
        }

        public static string renderByte(byte b)
        {
            if (mustEscapeChar(b))
                return hexEscape(b);

            return ((char) b) + "";
        }


        /// <summary>
        /// Values up to 0xFF give one escape, and larger ones give one escape per byte, high byte
        /// first: 0x41 gives "~41" and 0x1234 gives "~12~34". Zero, negative values and values
        /// above 0xFFFFFF all give "~00".
        /// </summary>
        public static string hexEscape(int chr)
        {
            if (chr <= 0x0)
                return "~00";

            if (chr <= 0xFF)
                return "~" + chr.ToString("X2");

            if (chr <= 0xFFFF)
                return "~" + ((chr & 0xFF00) >> 8).ToString("X2") +
                       "~" + ((chr & 0xFF)).ToString("X2");

            if (chr <= 0xFFFFFF)
                return "~" + ((chr & 0xFF0000) >> 16).ToString("X2") +
                       "~" + ((chr & 0xFF00) >> 8).ToString("X2") +
                       "~" + ((chr & 0xFF)).ToString("X2");

            return "~00";
        }

        /**
        * Keeps only 0x00 and 0x20-0x7E ... drops anything else
        */
        public static byte[] stripNonPrintable(byte[] rawData)
        {
            // Keeps the input order, so {0x41, 0x0A, 0x00} becomes {0x41, 0x00}.
            var printable = new List<byte>(rawData.Length);

            foreach (var b in rawData)
                if (b == 0x0 || b > 0x1F && b < 0x7F)
                    printable.Add(b);

            return printable.ToArray();
        }


        public static ResultBundle readStreamToCodepage(
            BinaryReader br,
            MSCodePage.NAME codePage,
            uint sizeToRead,
            uint maxReadAllowed
            )
        {
            // ReadBytes takes an int count, so both values must fit in one before the cast below.
            if (sizeToRead > int.MaxValue || maxReadAllowed > int.MaxValue)
            {
                throw new Exception("Read value/limit too large:  " + sizeToRead + "/" + maxReadAllowed);
            }

            var rendered = "";
            bool usedDefault = false;
            bool foundNull = false;

            // Asking for 300 bytes with a limit of 256 reads 256 and sets the truncated flag; a
            // stream that ends early gives fewer bytes without setting it.
            var truncatedRead = sizeToRead > maxReadAllowed;
            var cappedSizeToRead = truncatedRead ? maxReadAllowed : sizeToRead;
            var bytesRead = br.ReadBytes((int) cappedSizeToRead);

            if (bytesRead.Length != 0)
            {
                // The enum value is passed to Encoding.GetEncoding as the code page number;
                // INVALID falls back to ASCII and records that in the default flag.
                if (codePage != MSCodePage.NAME.INVALID)
                    rendered = StringUtil.infEscape(Encoding.GetEncoding((int) codePage).GetString(bytesRead));
                else
                {
                    usedDefault = true;
                    rendered = StringUtil.infEscape(Encoding.ASCII.GetString(bytesRead));
                }
            }

            // The null flag is judged on the raw bytes, not on the decoded text.
            foreach (var b in bytesRead)
            {
                if (b == 0x0)
                {
                    foundNull = true;
                    break;
                }
            }

            var bundle = new ResultBundle();
            bundle.setRendered(rendered);
            bundle.setContainsNulls(foundNull);
            bundle.setDefaultRendered(usedDefault);
            bundle.setTruncatedRead(truncatedRead);
            return bundle;
        }


        public static ResultBundle readStreamToCodepageUnicode(
            BinaryReader br,
            MSCodePage.NAME codePage,
            uint sizeToRead,
            uint maxReadAllowed
            )
        {
            if (maxReadAllowed > int.MaxValue)
                throw new ArgumentOutOfRangeException("Read value/limit too large:  " + sizeToRead + "/" +
                                                      maxReadAllowed);

            var rendered = "";
            var usedDefault = false;
            var failedModulus = false;
            var unicodeNulls = false;

            // Oddness is judged on the requested size, before capping.
            failedModulus = sizeToRead % 2 != 0;

            var truncatedRead = sizeToRead > maxReadAllowed;
            var cappedSizeToRead = truncatedRead ? maxReadAllowed : sizeToRead;
            var bytesRead = br.ReadBytes((int) cappedSizeToRead);

            if (bytesRead.Length != 0)
            {
                if (codePage != MSCodePage.NAME.INVALID)
                    rendered = StringUtil.infEscape(Encoding.GetEncoding((int) codePage).GetString(bytesRead));
                else
                {
                    // The default decoding here is UTF-16 little-endian rather than ASCII.
                    rendered = StringUtil.infEscape(Encoding.Unicode.GetString(bytesRead));
                    usedDefault = true;
                }
            }

            // Only aligned pairs are checked and a trailing odd byte is ignored: 41 00 00 41 has
            // no aligned zero pair and leaves the flag false, while 41 00 00 00 sets it.
            for (var i = 0; i < bytesRead.Length - 1; i += 2)
                if (bytesRead[i] == 0x0 && bytesRead[i + 1] == 0x0)
                {
                    unicodeNulls = true;
                    break;
                }

            var bundle = new ResultBundle();
            bundle.setRendered(rendered);
            bundle.setContainsNulls(unicodeNulls);
            bundle.setDefaultRendered(usedDefault);
            bundle.setTruncatedRead(truncatedRead);
            bundle.setFailedModulus(failedModulus);
            return bundle;
        }
    }
}

/*
 * Describes one packed file: its name, relative extraction folder, expected version, three UTC
 * timestamps, decompressed and compressed byte lengths, and where its compressed bytes start in
 * the data stream. ToString writes the nine values as one comma-separated line in the order of the
 * Index constants. That is the line shape the index reader splits and parses back, so the
 * constants, FieldCount and ToString must change together.
 */
using System;
using System.Globalization;

namespace BraneVik
{
    public class CompressedFileInfo
    {
        /// <summary>
        /// Zero-based positions of each field in a comma-separated index line; FieldCount is the
        /// number of parts a line must split into.
        /// </summary>
        public const int IndexFileName           = 0;
        public const int IndexExtractionPath     = 1;
        public const int IndexVersion            = 2;
        public const int IndexCreationTimeUtc    = 3;
        public const int IndexLastAccessTimeUtc  = 4;
        public const int IndexLastWriteTimeUtc   = 5;
        public const int IndexDecompressedLength = 6;
        public const int IndexCompressedLength   = 7;
        public const int IndexOffsetInStream     = 8;
        public const int FieldCount              = 9;

        /// <summary>
        /// Four-digit year, two-digit month and day, 24-hour clock and no fractional seconds, so
        /// sub-second parts of a time are lost on the way through an index line.
        /// </summary>
        public const string DateTimeFormat = "yyyy/MM/dd HH:mm:ss";

        public string FileName { get; set; }
        public string ExtractionPath { get; set; }
        /// <summary>
        /// Version, the timestamps and DecompressedLength are set only through the constructor;
        /// name, path, compressed length and offset stay publicly writable.
        /// </summary>
        public string Version { get; private set; }
        public DateTime CreationTimeUtc { get; private set; }
        public DateTime LastAccessTimeUtc { get; private set; }
        public DateTime LastWriteTimeUtc { get; private set; }
        public long DecompressedLength { get; private set; }
        public long CompressedLength { get; set; }
        public long OffsetInStream { get; set; }

        public CompressedFileInfo(string fileName,
                                  string extractionPath,
                                  string version,
                                  DateTime creationTimeUtc,
                                  DateTime lastAccessTimeUtc,
                                  DateTime lastWriteTimeUtc,
                                  long decompressedLength,
                                  long compressedLength = 0,
                                  long offsetInStream = 0)
        {
            FileName = fileName;
            ExtractionPath = extractionPath;
            Version = version;
            CreationTimeUtc = creationTimeUtc;
            LastAccessTimeUtc = lastAccessTimeUtc;
            LastWriteTimeUtc = lastWriteTimeUtc;
            DecompressedLength = decompressedLength;
            CompressedLength = compressedLength;
            OffsetInStream = offsetInStream;
        }

        public override string ToString()
        {
            // The invariant culture keeps the '/' and ':' separators exactly as written whatever
            // the machine's culture, so ParseExact with the same format reads them back.
            string creation = CreationTimeUtc.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            string access   = LastAccessTimeUtc.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            string write    = LastWriteTimeUtc.ToString(DateTimeFormat, CultureInfo.InvariantCulture);

            return String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                                 FileName,
                                 ExtractionPath,
                                 Version,
                                 creation,
                                 access,
                                 write,
                                 DecompressedLength,
                                 CompressedLength,
                                 OffsetInStream);
        }
    }
}

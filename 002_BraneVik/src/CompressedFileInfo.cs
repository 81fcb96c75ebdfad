using System;
using System.Globalization;


namespace BraneVik
{
    /// <summary>
    /// Represents compressed file info.
    /// </summary>
    public class CompressedFileInfo
    {
        /// <summary>
        /// Column positions of one index line. They must match the field order written by ToString,
        /// because ValidateIndexFile splits each line on commas and reads the parts by these
        /// indexes.
        /// </summary>
        public const int IndexFileName = 0;

        public const int IndexExtractionPath = 1;

        public const int IndexVersion = 2;

        public const int IndexCreationTimeUtc = 3;

        public const int IndexLastAccessTimeUtc = 4;

        public const int IndexLastWriteTimeUtc = 5;

        public const int IndexDecompressedLength = 6;

        public const int IndexCompressedLength = 7;

        public const int IndexOffsetInStream = 8;

        /// <summary>
        /// Number of comma-separated columns in an index line. A line with any other count is
        /// rejected, so no field may itself contain a comma.
        /// </summary>
        public const int FieldCount = 9;


        /// <summary>
        /// Used with the invariant culture by both ToString and the index parser, so the slashes
        /// stay literal. Times keep whole seconds only, and any sub-second part is lost on the
        /// round trip.
        /// </summary>
        public const string DateTimeFormat = "yyyy/MM/dd HH:mm:ss";


        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        /// <value>
        /// The file name.
        /// </value>
        public string FileName { get; set; }


        /// <summary>
        /// Gets or sets the extraction path.
        /// </summary>
        /// <value>
        /// The extraction path.
        /// </value>
        public string ExtractionPath { get; set; }


        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version { get; private set; }


        /// <summary>
        /// Gets the creation time UTC.
        /// </summary>
        /// <value>
        /// The creation time UTC.
        /// </value>
        public DateTime CreationTimeUtc { get; private set; }


        /// <summary>
        /// Gets the last access time UTC.
        /// </summary>
        /// <value>
        /// The last access time UTC.
        /// </value>
        public DateTime LastAccessTimeUtc { get; private set; }


        /// <summary>
        /// Gets the last write time UTC.
        /// </summary>
        /// <value>
        /// The last write time UTC.
        /// </value>
        public DateTime LastWriteTimeUtc { get; private set; }


        /// <summary>
        /// Gets the size of the decompressed file.
        /// </summary>
        /// <value>
        /// The size of the decompressed file.
        /// </value>
        public long DecompressedLength { get; private set; }


        /// <summary>
        /// Gets or sets the size of the compressed file.
        /// </summary>
        /// <value>
        /// The size of the compressed file.
        /// </value>
        public long CompressedLength { get; set; }


        /// <summary>
        /// Gets or sets the offset in stream.
        /// </summary>
        /// <value>
        /// The offset in stream.
        /// </value>
        public long OffsetInStream { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="CompressedFileInfo"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="extractionPath">The extraction path.</param>
        /// <param name="version">The version.</param>
        /// <param name="creationTimeUtc">The creation time UTC.</param>
        /// <param name="lastAccessTimeUtc">The last access time UTC.</param>
        /// <param name="lastWriteTimeUtc">The last write time UTC.</param>
        /// <param name="decompressedLength">Length of the decompressed.</param>
        /// <param name="compressedLength">Length of the compressed.</param>
        /// <param name="offsetInStream">The offset in stream.</param>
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
            // Compressed length and offset default to 0 when the caller omits them.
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


        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Times are written in the same format and culture that DateTime.ParseExact expects
            // when the index is read back.
            string createTime = CreationTimeUtc.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            string accessTime = LastAccessTimeUtc.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            string writeTime = LastWriteTimeUtc.ToString(DateTimeFormat, CultureInfo.InvariantCulture);

            // Produces one index line in column order. Values are not escaped, so a comma inside a
            // name, path or version would break parsing.
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                FileName, ExtractionPath, Version, createTime, accessTime, writeTime,
                DecompressedLength, CompressedLength, OffsetInStream);
        }
    }
}

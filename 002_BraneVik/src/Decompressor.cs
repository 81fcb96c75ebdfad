/*
 * Extracts the files listed in a comma-separated index from one data file that holds gzip members
 * at recorded offsets, writing them into a destination folder. Decompress checks that both input
 * files exist and that the destination folder exists or can be created. ValidateIndexFile then
 * parses and checks every index line before DecompressFiles writes anything. DecompressFiles hands
 * each entry to DecompressFile up to three times; each attempt reopens the data file, seeks to the
 * entry's offset, inflates up to the recorded length, checks length and version, and copies the
 * recorded timestamps. Failures are reported through the caller's logging delegates and end as a
 * false result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Threading;


namespace BraneVik
{
    /// <summary>
    /// One instance handles one index/data pair, and its buffer is shared by every file extraction,
    /// so calls on the same instance must not overlap.
    /// </summary>
    public class Decompressor
    {
        public delegate void LogExceptionDelegate(Exception ex, string logMsg);

        public delegate void LogMessageDelegate(string logMsg);


        private readonly string _indexFile;
        private readonly string _dataFile;
        private readonly string _destinationFolder;
        /// <summary>
        /// Reused 1 MiB (1,048,576 byte) buffer that caps the size of each read in DecompressFile.
        /// </summary>
        private readonly byte[] _readWriteBuffer = new byte[1048576];


        /// <summary>
        /// These start as empty delegates so they can be invoked without a null check; combining a
        /// null caller delegate with += leaves them as the no-op.
        /// </summary>
        private readonly LogMessageDelegate _logMessage = delegate { };
        private readonly LogExceptionDelegate _logException = delegate { };


        private Decompressor()
        {

        }

        public Decompressor(string compressedDataIndex,
                            string compressedDataFile,
                            string destinationFolder,
                            LogMessageDelegate logMessage,
                            LogExceptionDelegate logException)
            : this()
        {
            _indexFile = compressedDataIndex;
            _dataFile = compressedDataFile;
            _destinationFolder = destinationFolder;

            // Set logging routine(s).
            _logMessage += logMessage;
            _logException += logException;
        }


        /// <summary>
        /// Decompresses the package.
        /// </summary>
        /// <returns>True if package decompressed, false otherwise.</returns>
        public bool Decompress()
        {
            // Any exception from the checks, validation or directory creation below ends here as a
            // logged false, including parse errors that ValidateIndexFile throws for malformed
            // dates or numbers.
            try
            {
                _logMessage("\nDecompress: starting.\n");

                if (!File.Exists(_indexFile))
                {
                    _logMessage(string.Format("Decompress: Index file '{0}' does not exist.", _indexFile));
                    return false;
                }

                if (!File.Exists(_dataFile))
                {
                    _logMessage(string.Format("Decompress: Data file '{0}' does not exist.", _dataFile));
                    return false;
                }

                if (!Directory.Exists(_destinationFolder))
                {
                    Directory.CreateDirectory(_destinationFolder);
                    // Checked again after creation so the method returns false instead of
                    // continuing if the folder is still not present.
                    if (!Directory.Exists(_destinationFolder))
                    {
                        _logMessage(string.Format("Decompress: Destination folder '{0}' does not exist.", _destinationFolder));
                        return false;
                    }
                }

                // Validate index file.
                List<CompressedFileInfo> filesToDecompress;
                // The whole index is parsed first, so one bad line stops the run before any file
                // is written.
                if (!ValidateIndexFile(out filesToDecompress))
                {
                    _logMessage("Decompress: Index file validation failed.");
                    return false;
                }

                // Stops at the first entry that fails all attempts; entries extracted before it
                // stay on disk.
                if (!DecompressFiles(filesToDecompress))
                {
                    _logMessage("Decompress: failed.");
                    return false;
                }

                _logMessage("\nDecompress: completed");
            }
            catch (Exception ex)
            {
                _logException(ex, "Decompress: failed");

                return false;
            }

            return true;
        }


        /// <summary>
        /// Validates the index file.
        /// </summary>
        /// <param name="filesToDecompress">The compressed files to decompress.</param>
        /// <returns>True if valid index file, false otherwise.</returns>
        private bool ValidateIndexFile(out List<CompressedFileInfo> filesToDecompress)
        {
            // Assigned before anything else, so the out parameter holds a non-null list even when
            // the method returns false.
            filesToDecompress = new List<CompressedFileInfo>();

            // Full path with exactly one trailing separator: C:\pkg and C:\pkg\ both become
            // C:\pkg\, so the prefix test below cannot accept a sibling such as C:\pkg2\a.dll.
            string destinationRoot = Path.GetFullPath(_destinationFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            using (var rdr = new StreamReader(_indexFile))
            {
                string indexLine;
                // Lines are read one at a time and blank or whitespace-only lines are skipped; an
                // index with no other lines yields an empty list and true.
                while ((indexLine = rdr.ReadLine()) != null)
                {
                    // Skip empty lines.
                    string trimmedIndexLine = indexLine.Trim();
                    if (string.IsNullOrEmpty(trimmedIndexLine))
                    {
                        continue;
                    }

                    // Parse the index line.
                    string[] parts = trimmedIndexLine.Split(',');
                    // Fields are split on every comma with no quoting, so a file name or path that
                    // contains a comma gives more than nine parts and rejects the whole index.
                    if (parts.Length != CompressedFileInfo.FieldCount)
                    {
                        _logMessage(string.Format("ValidateIndexFile: Cannot parse index line '{0}'", trimmedIndexLine));
                        return false;
                    }

                    // Extract the fields.
                    string fileName = parts[CompressedFileInfo.IndexFileName];
                    string extractionPath = parts[CompressedFileInfo.IndexExtractionPath];
                    string version = parts[CompressedFileInfo.IndexVersion];
                    // The file must land inside the destination folder (destinationRoot): a rooted
                    // path or ".." segments that lead out of it reject the whole index.
                    if (!Path.GetFullPath(Path.Combine(_destinationFolder, extractionPath, fileName)).StartsWith(destinationRoot, StringComparison.Ordinal))
                    {
                        _logMessage(string.Format("ValidateIndexFile: '{0}' lies outside the destination folder", trimmedIndexLine));
                        return false;
                    }
                    // Dates must match the yyyy/MM/dd HH:mm:ss layout exactly in the invariant
                    // culture, the same layout CompressedFileInfo.ToString writes; a mismatch
                    // throws FormatException, which Decompress catches.
                    DateTime createTime = DateTime.ParseExact(parts[CompressedFileInfo.IndexCreationTimeUtc],
                                                              CompressedFileInfo.DateTimeFormat,
                                                              CultureInfo.InvariantCulture);
                    DateTime lastAccessTime = DateTime.ParseExact(parts[CompressedFileInfo.IndexLastAccessTimeUtc],
                                                                  CompressedFileInfo.DateTimeFormat,
                                                                  CultureInfo.InvariantCulture);
                    DateTime lastWriteTime = DateTime.ParseExact(parts[CompressedFileInfo.IndexLastWriteTimeUtc],
                                                                 CompressedFileInfo.DateTimeFormat,
                                                                 CultureInfo.InvariantCulture);
                    // Non-numeric or out-of-range lengths and offsets throw here and, like bad
                    // dates, end the run through the catch in Decompress.
                    long decompressedLength = long.Parse(parts[CompressedFileInfo.IndexDecompressedLength]);
                    long compressedLength = long.Parse(parts[CompressedFileInfo.IndexCompressedLength]);
                    long offsetInStream = long.Parse(parts[CompressedFileInfo.IndexOffsetInStream]);

                    var fileInfo = new CompressedFileInfo(fileName, extractionPath, version, createTime,
                        lastAccessTime, lastWriteTime, decompressedLength,
                        compressedLength, offsetInStream);

                    filesToDecompress.Add(fileInfo);
                }
            }

            return true;
        }


        /// <summary>
        /// Decompresses the components.
        /// </summary>
        /// <param name="filesToDecompress">The files to decompress.</param>
        /// <returns>True if successful, false otherwise.</returns>
        private bool DecompressFiles(IEnumerable<CompressedFileInfo> filesToDecompress)
        {
            int count = 0;

            try
            {
                foreach (CompressedFileInfo fileToDecompress in filesToDecompress)
                {
                    _logMessage(string.Format("DecompressFiles: {0}", fileToDecompress.FileName));

                    // Extract the file to disk.
                    const int maxCallCount = 3;
                    bool decompressResult = false;
                    // Up to three attempts per entry; each attempt recreates the output file from
                    // scratch.
                    for (int i = 0; !decompressResult && i < maxCallCount; i++)
                    {
                        decompressResult = DecompressFile(fileToDecompress);
                        if (!decompressResult)
                        {
                            // Runs after every failed attempt including the third, so an entry
                            // that never succeeds costs about 9 seconds of sleeping before false
                            // is returned.
                            Thread.Sleep(3000); // Brief pause before retrying.
                        }
                    }
                    if (!decompressResult)
                    {
                        return false;
                    }

                    count++;

                    _logMessage(string.Format("DecompressFiles: {0} len={1} version={2}\n",
                        fileToDecompress.FileName, fileToDecompress.DecompressedLength, fileToDecompress.Version));
                }

                _logMessage(string.Format("DecompressFiles: successfully decompressed {0} files.", count));
            }
            catch (Exception ex)
            {
                // Catches exceptions that escape DecompressFile, such as a failure creating the
                // extraction directory; these are not retried.
                _logException(ex, "DecompressFiles: failed");
                return false;
            }

            return true;
        }


        /// <summary>
        /// Copies the specified file and decompresses it.
        /// </summary>
        /// <param name="fileToDecompress">The file to decompress.</param>
        /// <returns>True if file decompressed successfully, false otherwise.</returns>
        private bool DecompressFile(CompressedFileInfo fileToDecompress)
        {
            // Create destination directory.
            string extractionPath = Path.Combine(_destinationFolder, fileToDecompress.ExtractionPath);
            // Directory creation sits outside the try below, so an error here propagates to the
            // catch in DecompressFiles instead of returning false for another attempt.
            if (!Directory.Exists(extractionPath))
            {
                Directory.CreateDirectory(extractionPath);
            }

            // Create the destination file.
            string destinationFile = Path.Combine(extractionPath, fileToDecompress.FileName);

            try
            {
                // The data file is reopened for each attempt with read sharing; disposing the
                // GZipStream also closes it.
                using (var sourceFile = new FileStream(_dataFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Seek to the start of the compressed file part.
                    sourceFile.Seek(fileToDecompress.OffsetInStream, SeekOrigin.Begin);

                    // Decompress compressed data.
                    using (var gzipStream = new GZipStream(sourceFile, CompressionMode.Decompress))
                    using (var destFileStream = new FileStream(destinationFile, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        // Counts bytes written so far; the loop stops once this reaches
                        // DecompressedLength, so any data after that point in the stream is
                        // ignored.
                        long sourceLength = 0;
                        while (sourceLength < fileToDecompress.DecompressedLength)
                        {
                            // Requests at most the remaining count and never more than the buffer,
                            // so the cast to int cannot overflow; for example, 2,500,000 bytes are
                            // requested as 1,048,576, 1,048,576 and 402,848, or in more reads if
                            // Read returns fewer bytes.
                            int lengthToDecompress = (int)Math.Min(_readWriteBuffer.Length, fileToDecompress.DecompressedLength - sourceLength);

                            int decompressedBytesCount = gzipStream.Read(_readWriteBuffer, 0, lengthToDecompress);
                            if (decompressedBytesCount == 0)
                            {
                                break; // Compressed data ended early; the length check below reports it.
                            }
                            destFileStream.Write(_readWriteBuffer, 0, decompressedBytesCount);

                            sourceLength += decompressedBytesCount;
                        }
                    }
                }


                // Verify the file size.
                var fileInfo = new FileInfo(destinationFile);
                // Measured after both streams are disposed so the length reflects all flushed
                // output; a compressed member that ends early shows up here as a mismatch.
                long destinationFileLength = fileInfo.Length;
                if (destinationFileLength != fileToDecompress.DecompressedLength)
                {
                    _logMessage(string.Format("DecompressFile: '{0}' file length on disk {1} does not match expected length {2}",
                        destinationFile, destinationFileLength, fileToDecompress.DecompressedLength));
                    return false;
                }

                // Verify the file version (if no version info on disk then expect blank from the index file).
                string destinationFileVersion = FileVersionInfo.GetVersionInfo(destinationFile).FileVersion;
                // FileVersionInfo returns the version resource string, or null for a file without
                // one, while an empty index field is ""; the inner test treats null and empty as
                // equal.
                if (destinationFileVersion != fileToDecompress.Version)
                {
                    if (!string.IsNullOrEmpty(destinationFileVersion) || !string.IsNullOrEmpty(fileToDecompress.Version))
                    {
                        _logMessage(string.Format("DecompressFile: '{0}' file version on disk {1} does not match expected version {2}",
                            destinationFile, destinationFileVersion, fileToDecompress.Version));
                        return false;
                    }
                }

                // Preserve the timestamps.
                fileInfo.CreationTimeUtc = fileToDecompress.CreationTimeUtc;
                // Timestamps are applied only after both checks pass; an exception while setting
                // any of them is logged below and makes the attempt fail, which leads to a retry.
                fileInfo.LastAccessTimeUtc = fileToDecompress.LastAccessTimeUtc;
                fileInfo.LastWriteTimeUtc = fileToDecompress.LastWriteTimeUtc;
            }
            catch (Exception ex)
            {
                _logException(ex, "DecompressFile: failed");
                return false;
            }

            return true;
        }
    }
}

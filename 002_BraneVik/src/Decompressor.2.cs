/*
 * Unpacks files from a data file holding gzip data at per-entry offsets, guided by a text index
 * with one CompressedFileInfo line per file. Decompress checks that both inputs exist and that the
 * destination folder exists or can be created. ValidateIndexFile then parses and path-checks every
 * line before anything is written, and only then does DecompressFiles extract the entries in index
 * order, giving DecompressFile up to three attempts each. DecompressFile seeks to the entry's
 * offset, inflates the expected number of bytes into the destination, verifies length and file
 * version, and copies the recorded timestamps. Every step reports through the two logging
 * delegates and turns failures into a false result.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Globalization;

namespace BraneVik
{
    public class Decompressor
    {
        /// <summary>
        /// Callbacks supplied by the caller; all progress and error text from this class goes
        /// through them.
        /// </summary>
        public delegate void LogMessageDelegate(string logMsg);
        public delegate void LogExceptionDelegate(Exception ex, string logMsg);

        private readonly string _indexFile;
        private readonly string _dataFile;
        private readonly string _destinationFolder;

        /// <summary>
        /// One 1 MiB buffer reused by every DecompressFile call, retries included.
        /// </summary>
        private readonly byte[] _readWriteBuffer = new byte[1048576];
        /// <summary>
        /// These start as no-op delegates, and the constructor combines the caller's delegates onto
        /// them. Combining with null leaves the no-op, so log calls never hit a null delegate.
        /// </summary>
        private readonly LogMessageDelegate _logMessage = (logMsg) => { };
        private readonly LogExceptionDelegate _logException = (ex, logMsg) => { };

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
            _logMessage += logMessage;
            _logException += logException;
        }

        /// <summary>
        /// Returns true only when every index entry was extracted and verified. A missing input or
        /// failed validation returns false with a log message. Any exception thrown along the way,
        /// including parse errors from ValidateIndexFile, is logged through _logException and also
        /// returns false.
        /// </summary>
        public bool Decompress()
        {
            try
            {
                _logMessage("\nDecompress: starting.\n");

                if (!File.Exists(_indexFile))
                {
                    _logMessage(String.Format("Decompress: Index file '{0}' does not exist.", _indexFile));
                    return false;
                }
                
                if (!File.Exists(_dataFile))
                {
                    _logMessage(String.Format("Decompress: Data file '{0}' does not exist.", _dataFile));
                    return false;
                }
              
                // CreateDirectory also creates missing parent folders; the second Exists check
                // catches a creation that did not take effect without throwing.
                if (!Directory.Exists(_destinationFolder))
                {
                    Directory.CreateDirectory(_destinationFolder);
                    if (!Directory.Exists(_destinationFolder))
                    {
                        _logMessage(String.Format("Decompress: Destination folder '{0}' does not exist.", _destinationFolder));
                        return false;
                    }
                }

                List<CompressedFileInfo> filesToDecompress;
                // The whole index is parsed and checked before any file is written, so a bad line
                // anywhere aborts the run with nothing extracted.
                if (!ValidateIndexFile(out filesToDecompress))
                {
                    _logMessage("Decompress: Index file validation failed.");
                    return false;
                }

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
        /// Reads the index line by line, skipping blank or whitespace-only lines. Each remaining
        /// line must split on commas into exactly FieldCount parts. A wrong count or a path outside
        /// the destination returns false at once. A bad date or number throws a FormatException
        /// that reaches the catch in Decompress. Fields are not trimmed, so spaces around a comma
        /// become part of the name or path.
        /// </summary>
        private bool ValidateIndexFile(out List<CompressedFileInfo> filesToDecompress)
        {
            filesToDecompress = new List<CompressedFileInfo>();

            // Full destination path with exactly one trailing separator: C:\out and C:\out\ both
            // become C:\out\, so the prefix test below cannot accept a sibling such as
            // C:\outside\file.
            string destinationRoot = Path.GetFullPath(_destinationFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            using (var reader = new StreamReader(_indexFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string trimLine = line.Trim();
                    if (!String.IsNullOrEmpty(trimLine))
                    {
                        string[] fieldArray = trimLine.Split(new char[] { ',' });

                        if (fieldArray.Length != CompressedFileInfo.FieldCount)
                        {
                            _logMessage(String.Format("ValidateIndexFile: Cannot parse index line '{0}'", trimLine));
                            return false;
                        }

                        string fileName          = fieldArray[CompressedFileInfo.IndexFileName];
                        string extractionPath    = fieldArray[CompressedFileInfo.IndexExtractionPath];
                        string version           = fieldArray[CompressedFileInfo.IndexVersion];
                        // The file must land inside the destination folder (destinationRoot): a rooted
                        // path or ".." segments that lead out of it reject the whole index.
                        if (!Path.GetFullPath(Path.Combine(_destinationFolder, extractionPath, fileName)).StartsWith(destinationRoot, StringComparison.Ordinal))
                        {
                            _logMessage(String.Format("ValidateIndexFile: '{0}' lies outside the destination folder", trimLine));
                            return false;
                        }
                        // Each timestamp must match DateTimeFormat exactly under the invariant
                        // culture; any other text throws.
                        DateTime creationTimeUtc = DateTime.ParseExact(fieldArray[CompressedFileInfo.IndexCreationTimeUtc], 
                                                                       CompressedFileInfo.DateTimeFormat, 
                                                                       CultureInfo.InvariantCulture);
                        DateTime accessTimeUtc   = DateTime.ParseExact(fieldArray[CompressedFileInfo.IndexLastAccessTimeUtc], 
                                                                       CompressedFileInfo.DateTimeFormat, 
                                                                       CultureInfo.InvariantCulture);
                        DateTime writeTimeUtc    = DateTime.ParseExact(fieldArray[CompressedFileInfo.IndexLastWriteTimeUtc], 
                                                                       CompressedFileInfo.DateTimeFormat, 
                                                                       CultureInfo.InvariantCulture);
                        // Lengths and offset are parsed as 64-bit integers; a non-numeric or
                        // out-of-range field throws.
                        long decompressedLength  = long.Parse(fieldArray[CompressedFileInfo.IndexDecompressedLength]);
                        long compressedLength    = long.Parse(fieldArray[CompressedFileInfo.IndexCompressedLength]);
                        long offsetInStream      = long.Parse(fieldArray[CompressedFileInfo.IndexOffsetInStream]);

                        filesToDecompress.Add(new CompressedFileInfo(fileName, 
                                                                     extractionPath, 
                                                                     version, 
                                                                     creationTimeUtc, 
                                                                     accessTimeUtc, 
                                                                     writeTimeUtc, 
                                                                     decompressedLength, 
                                                                     compressedLength, 
                                                                     offsetInStream));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Processes entries in index order and returns false at the first one that fails all three
        /// attempts; files already extracted stay on disk. Each failed attempt is followed by a
        /// three-second pause, the third included, so a file that never succeeds costs about nine
        /// seconds of waiting.
        /// </summary>
        private bool DecompressFiles(IEnumerable<CompressedFileInfo> filesToDecompress)
        {
            int count = 0;
            try
            {
                foreach (var fileToDecompress in filesToDecompress)
                {
                    _logMessage(String.Format("DecompressFiles: {0}", fileToDecompress.FileName));
                    var tryCount = 0;
                    var success = false;
                    while (!success && tryCount < 3)
                    {
                        // DecompressFile reopens the data file and recreates the output each time,
                        // so a retry starts from scratch rather than appending.
                        success = DecompressFile(fileToDecompress);
                        tryCount++;
                        if (!success)
                        {
                            System.Threading.Thread.Sleep(3000);                            
                        }
                    }
                    if (!success)
                    {
                        return false;
                    }

                    count++;
                    _logMessage(String.Format("DecompressFiles: {0} len={1} version={2}\n", 
                                              fileToDecompress.FileName, 
                                              fileToDecompress.DecompressedLength, 
                                              fileToDecompress.Version));
                }
                _logMessage(String.Format("DecompressFiles: successfully decompressed {0} files.", count));
            }
            catch (Exception ex)
            {
                _logException(ex, "DecompressFiles: failed");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Extracts one entry to destination\ExtractionPath\FileName, creating the subfolder if
        /// needed. Returns false on a length or version mismatch or on any exception, each of them
        /// logged.
        /// </summary>
        private bool DecompressFile(CompressedFileInfo fileToDecompress)
        {
            var destinationFolder = Path.Combine(_destinationFolder, fileToDecompress.ExtractionPath);
            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }

            var destinationFilePath = Path.Combine(destinationFolder, fileToDecompress.FileName);

            try
            {
                // The data file is opened read-only with read sharing for each entry. The position
                // is set before the gzip reader wraps the stream, so decompression begins at this
                // entry's first compressed byte.
                using (var compressedFileStream = new FileStream(_dataFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    compressedFileStream.Seek(fileToDecompress.OffsetInStream, SeekOrigin.Begin);
                    using (var decompressionStream = new GZipStream(compressedFileStream, CompressionMode.Decompress))
                    {
                        // FileMode.Create overwrites an existing file of the same name, including
                        // one left by an earlier failed attempt.
                        using (var decompressedFileStream = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                        {
                            long bytesRead = 0;
                            // Copies DecompressedLength bytes, or less when the compressed data
                            // ends early; the length check below then reports it.
                            while (bytesRead < fileToDecompress.DecompressedLength)
                            {
                                // Never asks for more than the buffer holds or the bytes still
                                // owed. For a DecompressedLength of 2,500,000 the reads request
                                // 1,048,576, 1,048,576 and then 402,848. The value fits in an int
                                // because it is at most the buffer length.
                                var bytesToRead = (int)Math.Min(_readWriteBuffer.Length, fileToDecompress.DecompressedLength - bytesRead);
                                var bytesReadThisTime = decompressionStream.Read(_readWriteBuffer, 0, bytesToRead);
                                if (bytesReadThisTime == 0)
                                {
                                    break;
                                }
                                decompressedFileStream.Write(_readWriteBuffer, 0, bytesReadThisTime);
                                bytesRead += bytesReadThisTime;
                            }
                        }
                    }
                }

                // Checked only after all three streams are disposed, so the written bytes are
                // flushed and the on-disk length is final.
                var decompressedFileInfo = new FileInfo(destinationFilePath);

                var actualFileLength = decompressedFileInfo.Length;
                if (actualFileLength != fileToDecompress.DecompressedLength)
                {
                    _logMessage(String.Format("DecompressFile: '{0}' file length on disk {1} does not match expected length {2}", 
                                              destinationFilePath, actualFileLength, fileToDecompress.DecompressedLength));
                    return false;
                }

                var versionInfo = FileVersionInfo.GetVersionInfo(destinationFilePath);
                var actualVersion = versionInfo.FileVersion;
                // A mismatch counts only when the strings differ and at least one is non-empty, so
                // a null FileVersion and an empty index version are treated as equal.
                if (actualVersion != fileToDecompress.Version && (!String.IsNullOrEmpty(actualVersion) || !String.IsNullOrEmpty(fileToDecompress.Version)))
                {
                    _logMessage(String.Format("DecompressFile: '{0}' file version on disk {1} does not match expected version {2}", 
                                              destinationFilePath, actualVersion, fileToDecompress.Version));
                    return false;
                }

                // Timestamps are applied last, after the output stream is closed, so the writes
                // above cannot change them again.
                decompressedFileInfo.CreationTimeUtc = fileToDecompress.CreationTimeUtc;
                decompressedFileInfo.LastAccessTimeUtc = fileToDecompress.LastAccessTimeUtc;
                decompressedFileInfo.LastWriteTimeUtc = fileToDecompress.LastWriteTimeUtc;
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

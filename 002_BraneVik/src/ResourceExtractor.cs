using System;
using System.IO;
using System.Threading;


namespace BraneVik
{
    struct DircontentInfo
    {
        public int FilesCount { get; set; }
        public int FoldersCount { get; set; }

        public bool IsEmpty
        {
            // Empty only when both counts are zero.
            get { return (FilesCount == 0 && FoldersCount == 0); }
        }
    }
    

    class ResourceExtractor
    {
        private const string TempFolderName = "cypkg_tmp";
        private const string IndexFileName = "Index.txt";
        private const string DataFileName = "Data.dat";


        /// <summary>
        /// This instance initializer reads a static field that is declared below it. That works
        /// because static fields are initialized before any instance is created.
        /// </summary>
        private readonly string TempFolderPath = Path.Combine(DefaultExtractionfolder, TempFolderName);
        private static readonly string DefaultExtractionfolder = Program.CurrentFolder;


        private string _indexFilePath, _dataFilePath;


        public ResourceExtractor()
        {
            // Do nothing.
        }


        /// <summary>
        /// Extracts this instance.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        public bool Extract()
        {
            // Extract embedded resources to the temp folder.
            if (!ExtractEmbeddedResources())
            {
                Console.WriteLine("BraneVik failed.");
                LogMessage("Extract: Extraction failed.");
                // Cleanup runs on every exit path. If the folder cannot be deleted, DeleteFolder
                // throws and Main reports exit code 1.
                CleanUp();
                return false;
            }

            // Decompress the package into the destination folder.
            if (!DecompressPackage())
            {
                Console.WriteLine("BraneVik failed.");
                LogMessage("Extract: Decompression failed.");
                CleanUp();
                return false;
            }


            // Cleanup temporary files.
            CleanUp();

            Console.WriteLine("BraneVik completed.");
            LogMessage("Extract: completed.");
            return true;
        }


        /// <summary>
        /// Extracts the embedded resources to the temp folder.
        /// </summary>
        /// <returns>
        /// True if extracted OK, false otherwise.
        /// </returns>
        private bool ExtractEmbeddedResources()
        {
            string folderPath = TempFolderPath;

            LogMessage("ExtractResources: starting. ");

            // The fixed folder name means an existing temp folder fails the run instead of being
            // reused. The failure path in Extract then calls CleanUp, which deletes that folder.
            if (string.IsNullOrEmpty(folderPath) || Directory.Exists(folderPath))
            {
                LogMessage("ExtractResources: failed - could not find available temp local updates folder name in installation parent folder.");
                return false;
            }

            try
            {
                if (!Directory.CreateDirectory(folderPath).Exists)
                {
                    LogMessage(string.Format("ExtractResources: failed - temp local updates folder '{0}' not created.", folderPath));
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogException(ex, string.Format("ExtractResources: error - temp local updates folder '{0}' not created.", folderPath));
                return false;
            }

            // Extract the index file to disk.
            try
            {
                byte[] indexFileBytes = Properties.Resources.CompressedIndexFile;
                _indexFilePath = Path.Combine(folderPath, IndexFileName);
                // CreateNew throws if the file already exists. The folder was created just above,
                // so it holds only what this run writes.
                using (var source = new FileStream(_indexFilePath, FileMode.CreateNew, FileAccess.Write, FileShare.Read))
                {
                    source.Write(indexFileBytes, 0, indexFileBytes.Length);
                }
            }
            catch (Exception ex)
            {
                LogException(ex, string.Format("ExtractResources: error - could not extract index file to temp local update folder '{0}'.", folderPath));
                return false;
            }

            // Extract the data file to disk.
            try
            {
                byte[] dataFileBytes = Properties.Resources.CompressedDataFile;
                _dataFilePath = Path.Combine(folderPath, DataFileName);
                using (var source = new FileStream(_dataFilePath, FileMode.CreateNew, FileAccess.Write, FileShare.Read))
                {
                    source.Write(dataFileBytes, 0, dataFileBytes.Length);
                }
            }
            catch (Exception ex)
            {
                LogException(ex, string.Format("ExtractResources: error - could not extract data file to temp local update folder '{0}'.", folderPath));
                return false;
            }


            LogMessage("ExtractResources: completed.");
            return true;
        }


        /// <summary>
        /// Decompresses the package.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        private bool DecompressPackage()
        {
            // Files are decompressed next to the executable, in the same parent folder that holds
            // the temp folder.
            string destinationFolder = DefaultExtractionfolder;

            LogMessage(string.Format("DecompressPackage: starting - index='{0}' data='{1}' folder='{2}'.",
                _indexFilePath, _dataFilePath, destinationFolder));

            var decompressor = new Decompressor(_indexFilePath, _dataFilePath, destinationFolder, LogMessage, LogException);

            if (!decompressor.Decompress())
            {
                LogMessage("DecompressComponents: failed.");
                return false;
            }

            LogMessage("DecompressComponents: completed.");

            return true;
        }


        /// <summary>
        /// Cleans up temporary files.
        /// </summary>
        private void CleanUp()
        {
            Console.WriteLine("Cleanup temporary files.");

            // Delete the resources temp directory and all its child contents.
            if (Directory.Exists(TempFolderPath))
            {
                DeleteFolder(TempFolderPath, true);
            }
        }

        // Deletes a directory, retrying while it cannot be deleted; the final attempt lets its exception through.
        private static void DeleteFolder(string folderPath, bool recursive)
        {
            // Retry in case the folder gets locked for a while (aka. other updaters)
            bool isDone = false;
            // Sixty attempts with a 3-second pause after each failure give about 180 seconds
            // before the final attempt.
            const int maxRetry = 60; // 180 seconds
            for (int trial = 0; trial < maxRetry && !isDone; ++trial)
            {
                try
                {
                    Directory.Delete(folderPath, recursive); // Try to delete the directory to release temp updater folder.
                    isDone = true;
                }
                catch (DirectoryNotFoundException) // Temp updater deleted, by another updater.
                {
                    // A folder that is already gone counts as deleted.
                    isDone = true;
                }
                catch
                {
                    Thread.Sleep(3000);
                }
                
            }

            // Final try. If it fails, throw.
            if (!isDone)
            {
                // One more attempt after the retries. Its exception is not caught here.
                Directory.Delete(folderPath, recursive);
            }
        }


        /// <summary>
        /// Log a message.
        /// </summary>
        /// <param name="msg">The message to log.</param>
        private static void LogMessage(string msg)
        {
            // Entries are tagged with Program's type name. They go through Trace.WriteLine, so
            // they are recorded only while the listener level is Verbose.
            Helpers.LogEx.Message(typeof(Program).ToString(), msg);
        }

        /// <summary>
        /// Log an exception.
        /// </summary>
        /// <param name="ex">The exception to log.</param>
        /// <param name="msg">The optional message to log.</param>
        private static void LogException(Exception ex, string msg = "")
        {
            Helpers.LogEx.Exception(typeof(Program).ToString(), ex, msg);
        }
    }
}

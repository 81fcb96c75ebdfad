/*
 * Writes the embedded index and data resources as files into a fresh temporary subfolder of the
 * executable's folder. It then runs Decompressor to unpack the package into the executable's
 * folder itself. Extract runs the two stages in order and calls CleanUp on every path out, so the
 * temp folder is removed after success and after either failure. All logging goes through LogEx
 * with the Program type name as source.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using BraneVik.Helpers;
using System.Threading;

namespace BraneVik
{
    class ResourceExtractor
    {
        const string TempFolderName     = "fenritec_tmp";
        const string IndexFileName      = "Index.txt";
        const string DataFileName       = "Data.dat";

        /// <summary>
        /// Both the extraction target and the temp folder derive from Program.CurrentFolder; the
        /// temp path is that folder plus TempFolderName.
        /// </summary>
        static private readonly string DefaultExtractionfolder = Program.CurrentFolder;
        readonly string TempFolderPath = Path.Combine(DefaultExtractionfolder, TempFolderName);

        private string _indexFilePath;
        private string _dataFilePath;

        /// <summary>
        /// Returns false if either stage fails; an exception from the final delete in CleanUp is
        /// not caught here and reaches Main.
        /// </summary>
        public bool Extract()
        {
            if (!ExtractEmbeddedResources())
            {
                Console.WriteLine("BraneVik failed.");
                LogMessage("Extract: Extraction failed.");
                CleanUp();
                return false;
            }

            if (!DecompressPackage())
            {
                Console.WriteLine("BraneVik failed.");
                LogMessage("Extract: Decompression failed.");
                CleanUp();
                return false;
            }

            CleanUp();
            
            Console.WriteLine("BraneVik completed.");
            LogMessage("Extract: completed.");
            return true;
        }

        private bool ExtractEmbeddedResources()
        {
            var targetFolder = TempFolderPath;

            LogMessage("ExtractResources: starting. ");

            // An existing temp folder fails the stage rather than being reused. Because Extract
            // then runs CleanUp, that folder and its contents are deleted.
            if (String.IsNullOrEmpty(targetFolder) || Directory.Exists(targetFolder))
            {
                LogMessage("ExtractResources: failed - could not find available temp local updates folder name in installation parent folder.");
                return false;
            }

            try
            {
                var folderInfo = Directory.CreateDirectory(targetFolder);
                if (folderInfo == null || !folderInfo.Exists)
                {
                    LogMessage(String.Format("ExtractResources: failed - temp local updates folder '{0}' not created.", targetFolder));
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogException(ex, String.Format("ExtractResources: error - temp local updates folder '{0}' not created.", targetFolder));
                return false;
            }

            try
            {
                byte[] indexFileBinary = Properties.Resources.CompressedIndexFile;
                _indexFilePath = Path.Combine(targetFolder, IndexFileName);
                // CreateNew refuses to overwrite an existing file; any error writing the resource
                // bytes is logged and returns false.
                using (var indexFileStream = new FileStream(_indexFilePath, FileMode.CreateNew, FileAccess.Write, FileShare.Read))
                {
                    indexFileStream.Write(indexFileBinary, 0, indexFileBinary.Length);
                }
            }
            catch (Exception ex)
            {
                LogException(ex, String.Format("ExtractResources: error - could not extract index file to temp local update folder '{0}'.", targetFolder));
                return false;
            }

            try
            {
                byte[] dataFileBinary = Properties.Resources.CompressedDataFile;
                _dataFilePath = Path.Combine(targetFolder, DataFileName);
                using (var dataFileStream = new FileStream(_dataFilePath, FileMode.CreateNew, FileAccess.Write, FileShare.Read))
                {
                    dataFileStream.Write(dataFileBinary, 0, dataFileBinary.Length);
                }
            }
            catch (Exception ex)
            {
                LogException(ex, String.Format("ExtractResources: error - could not extract data file to temp local update folder '{0}'.", targetFolder));
                return false;
            }

            LogMessage("ExtractResources: completed.");

            return true;
        }

        /// <summary>
        /// Unpacks into the executable's folder, passing this class's static logging methods as the
        /// Decompressor callbacks; the temp files are left for CleanUp.
        /// </summary>
        private bool DecompressPackage()
        {
            string destinationFolder = DefaultExtractionfolder;

            LogMessage(String.Format("DecompressPackage: starting - index='{0}' data='{1}' folder='{2}'.", _indexFilePath, _dataFilePath, destinationFolder));

            Decompressor dcmp = new Decompressor(_indexFilePath, _dataFilePath, destinationFolder, LogMessage, LogException);
            if (!dcmp.Decompress())
            {
                LogMessage("DecompressComponents: failed.");
                return false;
            }
            LogMessage("DecompressComponents: completed.");
            
            return true;
        }

        private void CleanUp()
        {
            Console.WriteLine("Cleanup temporary files.");
            if (Directory.Exists(TempFolderPath))
            {
                DeleteFolder(TempFolderPath, true);
            }
        }

        /// <summary>
        /// Makes up to 60 delete attempts three seconds apart, about three minutes in all, and
        /// counts a missing folder as deleted. Any other exception leads to a wait and another try.
        /// If every attempt fails, a last Directory.Delete runs outside the loop and its exception
        /// propagates to the caller.
        /// </summary>
        private static void DeleteFolder(string folderPath, bool recursive)
        {
            var folderDeleted = false;
            for(var i = 0; i < 60 && !folderDeleted; i++)
            {
                try
                {
                    Directory.Delete(folderPath, recursive);
                    folderDeleted = true; 
                }
                catch (DirectoryNotFoundException)
                {
                    // The folder doesn't exist, no need to try and delete it
                    // so just set folderDeleted to true to exit out of the loop
                    // if it hasn't already been set to true.
                    folderDeleted = true;
                }
                catch
                {
                    Thread.Sleep(3000);
                    continue;
                }
                // Reached only after a delete that succeeded or found no folder, ending the loop
                // at once.
                break;
            }
            
            if (!folderDeleted)
            {
                Directory.Delete(folderPath, recursive);
            }
        }

        /// <summary>
        /// The source is the full Program type name, so lines read "[BraneVik.Program] ...".
        /// </summary>
        private static void LogMessage(string msg)
        {
            LogEx.Message(typeof(Program).ToString(), msg);
        }

        private static void LogException(Exception ex, string msg = "")
        {
            LogEx.Exception(typeof(Program).ToString(), ex, msg);
        }
    }
}

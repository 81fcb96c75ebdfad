using System;
using System.IO;
using System.Reflection;
using BraneVik.Helpers;


namespace BraneVik
{
    class Program
    {
        /// <summary>
        /// The current folder path.
        /// </summary>
        internal static string CurrentFolder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);


        /// <summary>
        /// Defines the entry point of the application.
        /// </summary>
        /// <param name="args">The args.</param>
        /// <returns>0 on success.</returns>
        static int Main(string[] args)
        {
            int exitCode = 0;

            try
            {
                // Create the log facility.
                string logFolder = Path.Combine(CurrentFolder, "cypkg_logs");
                // Logs go to a folder beside the executable, and CurrentFolder derives that
                // location from the assembly CodeBase. The folder is created if it is missing.
                LogEx.Initialize(logFolder);


                // Show program header.
                ShowHeader();


                // Create resource extractor.
                var resourceExtractor = new ResourceExtractor();
                // The exit code is 0 only when extraction and decompression both succeed. Any
                // failure or uncaught exception gives 1.
                if (!resourceExtractor.Extract())
                {
                    exitCode = 1;
                }
            }
            catch (Exception ex)
            {
                LogEx.Exception(typeof(Program).ToString(), ex);
                exitCode = 1;
            }
            finally
            {
                // Runs on every path, so the log writer is closed even after an exception.
                LogEx.Dispose();
            }

            return exitCode;
        }


        /// <summary>
        /// Shows the header.
        /// </summary>
        private static void ShowHeader()
        {
            // Show header.
            Console.WriteLine("Sydaro, Inc. Sydaro Compressed Package");
            Console.WriteLine("Copyright (c) {0} Sydaro, Inc. All Rights Reserved.\n", DateTime.Now.Year);
        }
    }
}

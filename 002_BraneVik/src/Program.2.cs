/*
 * Entry point: sets up file logging in a folder beside the executable, prints a header and runs
 * ResourceExtractor. Returns exit code 0 on success, or 1 when extraction fails or throws; logging
 * is shut down in every case.
 */
using System;
using System.IO;
using System.Reflection;
using BraneVik.Helpers;

namespace BraneVik
{
    class Program
    {
        /// <summary>
        /// CodeBase is a file URI; its local path's folder is the executable's folder.
        /// </summary>
        static internal string CurrentFolder = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);

        static int Main(string[] args)
        {
            var result = 0;

            try
            {
                string logFolder = Path.Combine(CurrentFolder, "fenritec_logs");
                LogEx.Initialize(logFolder);

                ShowHeader();
 
                var extractor = new ResourceExtractor();
                if (!extractor.Extract())
                {
                    result = 1;
                }
            }
            catch (Exception ex)
            {
                LogEx.Exception(typeof (Program).ToString(), ex);
                result = 1;
            }
            finally
            {
                LogEx.Dispose();
            }

            return result;
        }

        static void ShowHeader()
        {
            Console.WriteLine("Sydaro, Inc. Sydaro Compressed Package");
            Console.WriteLine("Copyright (c) {0} Sydaro, Inc. All Rights Reserved.\n", DateTime.Now.Year);
        }
    }
}

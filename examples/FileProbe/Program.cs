/*
 * Command-line probe that opens the one file named in its arguments. It runs five format checks in
 * turn over a single shared stream and prints each check's verdict and detected type. It then
 * reports the qualified types, length and bytes read for the same file. It returns 1 with a usage
 * line unless exactly one argument is given, and 0 otherwise.
 */
using System;
using System.IO;
using Sydaro.CommonUtils.CanProcess;
using sydaro.enumerations;
using sydaro.util;

namespace FileProbe
{
    /// <summary>
    /// Runs each BasicParse probe over a file, then prints what ParseUtil.getFileFacts finds in it.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Matches the signature of the BasicParse checks, so they can sit in one array and be
        /// called in turn.
        /// </summary>
        delegate CanProcessResult Probe(ICanProcessStream stream, out FileType.PARSER fileType);

        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: mono FileProbe.exe FILE");
                return 1;
            }
            using (var file = File.OpenRead(args[0]))
            using (var stream = new CanProcessStream(file))
            {
                foreach (Probe probe in new Probe[] { BasicParse.CanProcessAsPDF, BasicParse.CanProcessAsPE, BasicParse.CanProcessAsMO, BasicParse.CanProcessAsOLE, BasicParse.CanProcessAsOOXML })
                {
                    FileType.PARSER type;
                    CanProcessResult result = probe(stream, out type);
                    Console.WriteLine("{0,-18} {1,-32} {2}", probe.Method.Name, result, type);
                }
                // Works on the raw FileStream rather than the CanProcessStream wrapper, passing a
                // fresh 4096-byte buffer.
                var facts = ParseUtil.getFileFacts(file, new byte[4096]);
                Console.WriteLine("qualified types: {0}", string.Join(", ", facts.getQualifiedTypes()));
                Console.WriteLine("length: {0}, bytes read: {1}", facts.getFileLength(), facts.getBytesRead());
            }
            return 0;
        }
    }
}

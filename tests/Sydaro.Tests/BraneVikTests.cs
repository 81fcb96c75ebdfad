/*
 * Tests the BraneVik package tool in two ways. One runs the built executable under mono and checks
 * what lands beside it. The other drives Decompressor directly against a package the tests build
 * themselves from gzip members and an index of CompressedFileInfo lines. Each test instance gets
 * its own folder, created in the constructor and deleted with all its contents by Dispose, which
 * xUnit calls after every test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using BraneVik;
using Xunit;

namespace Sydaro.Tests
{
    public class BraneVikTests : IDisposable
    {
        /// <summary>
        /// A new GUID without hyphens for every instance keeps repeated or parallel runs out of
        /// each other's folders.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "branevik-" + Guid.NewGuid().ToString("N"));

        public BraneVikTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        // Copies the built BraneVik.exe into the test folder and runs it with mono from another
        // working directory, so that only "beside the exe" can be where its files land.
        private int RunPackage(out string output)
        {
            string exe = Path.Combine(_folder, "BraneVik.exe");
            // The file copied is the assembly that defines Decompressor, so the run uses exactly
            // the build under test.
            File.Copy(typeof(Decompressor).Assembly.Location, exe);
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                WorkingDirectory = Path.GetTempPath(),
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                // All output is read before WaitForExit, because waiting first could block if the
                // child fills the redirected pipe.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void RunningTheExeUnpacksItsPackageBesideItself()
        {
            string output;
            Assert.Equal(0, RunPackage(out output));
            Assert.Contains("BraneVik completed.", output);

            // Both unpacked files must carry the same UTC last-write time and the exact texts held
            // in the executable's own package.
            var lastWrite = new DateTime(2026, 7, 31, 10, 30, 0);
            string readme = Path.Combine(_folder, "readme.txt");
            string notes = Path.Combine(_folder, "docs", "notes.txt");
            Assert.Equal(lastWrite, File.GetLastWriteTimeUtc(readme));
            Assert.Equal(lastWrite, File.GetLastWriteTimeUtc(notes));
            Assert.Equal("This folder was unpacked by BraneVik.\n", File.ReadAllText(readme));
            Assert.Equal("A second packaged file, unpacked into the docs subfolder.\n", File.ReadAllText(notes));

            // A successful run removes its cypkg_tmp work folder and leaves a log in cypkg_logs
            // named after the local date.
            Assert.False(Directory.Exists(Path.Combine(_folder, "cypkg_tmp")));
            Assert.True(File.Exists(Path.Combine(_folder, "cypkg_logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log")));
        }

        [Fact]
        public void AnExistingTempFolderFailsTheRunAndIsCleanedUp()
        {
            // A cypkg_tmp folder made beforehand must make the run exit with 1, and the test
            // expects that folder to be gone afterwards with nothing unpacked.
            Directory.CreateDirectory(Path.Combine(_folder, "cypkg_tmp"));

            string output;
            Assert.Equal(1, RunPackage(out output));
            Assert.Contains("BraneVik failed.", output);
            Assert.False(Directory.Exists(Path.Combine(_folder, "cypkg_tmp")));
            Assert.False(File.Exists(Path.Combine(_folder, "readme.txt")));
        }

        /// <summary>
        /// Returns one complete gzip member. The GZipStream must be disposed before ToArray so that
        /// its trailer is flushed into the buffer.
        /// </summary>
        private static byte[] Gzip(byte[] content)
        {
            using (var buffer = new MemoryStream())
            {
                using (var gzip = new GZipStream(buffer, CompressionMode.Compress))
                {
                    gzip.Write(content, 0, content.Length);
                }
                return buffer.ToArray();
            }
        }

        // Writes a package of the given files: their gzip members one after another in Data.dat,
        // and one CompressedFileInfo line each in Index.txt.
        private void WritePackage(params Tuple<CompressedFileInfo, byte[]>[] files)
        {
            var data = new List<byte>();
            var index = new StringBuilder();
            foreach (var file in files)
            {
                byte[] member = Gzip(file.Item2);
                // Length and offset are filled in after compressing, so each index line points at
                // its member's exact byte range. For example, a first member of 25 bytes gets
                // offset 0 and the next one gets offset 25.
                file.Item1.CompressedLength = member.Length;
                file.Item1.OffsetInStream = data.Count;
                data.AddRange(member);
                index.AppendLine(file.Item1.ToString());
            }
            File.WriteAllBytes(Path.Combine(_folder, "Data.dat"), data.ToArray());
            File.WriteAllText(Path.Combine(_folder, "Index.txt"), index.ToString());
        }

        private bool Decompress()
        {
            return new Decompressor(Path.Combine(_folder, "Index.txt"), Path.Combine(_folder, "Data.dat"),
                Path.Combine(_folder, "out"), null, null).Decompress();
        }

        [Fact]
        public void DecompressorRestoresEachIndexedFile()
        {
            var created = new DateTime(2020, 1, 2, 3, 4, 5);
            var written = new DateTime(2021, 6, 7, 8, 9, 10);
            // Gives 1,572,864 bytes, one and a half times 1048576. The data is seeded random, so
            // it barely compresses and is the same on every run.
            byte[] big = new byte[3 * 1048576 / 2];
            new Random(7).NextBytes(big);
            WritePackage(
                Tuple.Create(new CompressedFileInfo("a.txt", "", "", created, written, written, 5), Encoding.ASCII.GetBytes("hello")),
                Tuple.Create(new CompressedFileInfo("b.bin", "sub", "", created, created, written, big.Length), big),
                Tuple.Create(new CompressedFileInfo("empty.txt", "sub", "", created, created, written, 0), new byte[0]));

            Assert.True(Decompress());

            Assert.Equal("hello", File.ReadAllText(Path.Combine(_folder, "out", "a.txt")));
            Assert.Equal(big, File.ReadAllBytes(Path.Combine(_folder, "out", "sub", "b.bin")));
            // An empty file still gets its own gzip member and must come out with a length of
            // zero.
            Assert.Equal(0, new FileInfo(Path.Combine(_folder, "out", "sub", "empty.txt")).Length);
            Assert.Equal(written, File.GetLastWriteTimeUtc(Path.Combine(_folder, "out", "sub", "b.bin")));
        }

        [Fact]
        public void DecompressorRejectsABadIndexOrMissingData()
        {
            var when = new DateTime(2020, 1, 2, 3, 4, 5);
            WritePackage(Tuple.Create(new CompressedFileInfo("a.txt", "", "", when, when, when, 5), Encoding.ASCII.GetBytes("hello")));
            string index = Path.Combine(_folder, "Index.txt");
            // This trimmed single index line is the base for each corrupted variant below.
            string line = File.ReadAllText(index).Trim();

            // A trailing extra field must make the line unreadable.
            File.WriteAllText(index, line + ",extra");
            Assert.False(Decompress());

            // Dates are expected in year/month/day order, so the same date written day.month.year
            // must be refused.
            File.WriteAllText(index, line.Replace("2020/01/02", "02.01.2020"));
            Assert.False(Decompress());

            // An extraction path that leads out of the destination folder.
            File.WriteAllText(index, line.Replace("a.txt,,", "a.txt,..,"));
            Assert.False(Decompress());
            // The ".." path would resolve from out to the test folder itself, so no file may
            // appear there.
            Assert.False(File.Exists(Path.Combine(_folder, "a.txt")));

            File.WriteAllText(index, line);
            string data = Path.Combine(_folder, "Data.dat");
            // With Data.dat moved away, the run must fail before creating any output file.
            File.Move(data, data + ".away");
            Assert.False(Decompress());
            Assert.False(File.Exists(Path.Combine(_folder, "out", "a.txt")));

            File.Move(data + ".away", data);
            // The index now claims 6 bytes while the stored data holds the 5 bytes of hello, so
            // the run must be refused.
            File.WriteAllText(index, line.Replace(",5,", ",6,"));
            Assert.False(Decompress());
        }
    }
}

/*
 * Reads ZIP local file headers one after another from the stream's current position and yields
 * each entry's name and bytes, inflating Deflate entries and passing stored ones through. Entries
 * with flags in ProhibitedFlags, other compression methods or an uncompressed size above
 * int.MaxValue are skipped by seeking past their data. The walk ends at the first four bytes that
 * are not a local header signature, such as the central directory. The stream must be seekable.
 * Unpack is lazy, and its BinaryReader closes the stream when enumeration finishes; UnpackAll
 * drains it into a list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace sydaro.util
{
    public static class ZipUtils
    {
        [Flags]
        internal enum GeneralPurposeFlags : ushort
        {
            Encrypted = 0x0001,
            DeflateOrImplodeOption1 = 0x0002,
            DeflateOrImplodeOption2 = 0x0004,
            DataDescriptorAfterData = 0x0008,
            EnhancedDeflateReserved = 0x0010,
            Patch = 0x0020,
            StrongEncryption = 0x0040,
            Unused7 = 0x0080,
            Unused8 = 0x0100,
            Unused9 = 0x0200,
            Unused10 = 0x0400,
            FilenamesUtf8 = 0x0800,
            EnhancedPkwareReserved = 0x1000,
            LocalHeaderMasked = 0x2000,
            PkwareReserved14 = 0x4000,
            PkwareReserved15 = 0x8000,
        }

        private const uint PkLocalFileHeaderSig = 0x04034b50;

        /// <summary>
        /// An entry with any of these bits set is not decoded, but its compressed data is still
        /// passed over using the header's size.
        /// </summary>
        private const GeneralPurposeFlags ProhibitedFlags =
            GeneralPurposeFlags.Encrypted |
            GeneralPurposeFlags.DataDescriptorAfterData |
            GeneralPurposeFlags.EnhancedDeflateReserved |
            GeneralPurposeFlags.Patch |
            GeneralPurposeFlags.StrongEncryption |
            GeneralPurposeFlags.EnhancedPkwareReserved |
            GeneralPurposeFlags.LocalHeaderMasked |
            GeneralPurposeFlags.PkwareReserved14 |
            GeneralPurposeFlags.PkwareReserved15;

        public static List<UnzippedFile> UnpackAll(Stream st)
        {
            var retval = new List<UnzippedFile>();
            foreach (var uzFile in Unpack(st))
            {
                retval.Add(uzFile);
            }

            return retval;
        }

        public static IEnumerable<UnzippedFile> Unpack(Stream st)
        {
            using (var br = new BinaryReader(st))
            {
                while (br.ReadUInt32() == PkLocalFileHeaderSig) // local header signature
                {
                    // Skips the two-byte version-needed field; the later seek of 8 skips
                    // modification time, date and CRC-32, following the fixed local header layout.
                    br.BaseStream.Seek(2, SeekOrigin.Current);
                    var flags = br.ReadUInt16();
                    var compressionMethod = br.ReadUInt16();
                    // Only method 0, stored, and method 8, Deflate, are handled.
                    var validCompressionMethod = compressionMethod == 0x0000 || compressionMethod == 0x0008;

                    br.BaseStream.Seek(8, SeekOrigin.Current);

                    var compressedSize = br.ReadUInt32();
                    var uncompressedSize = br.ReadUInt32();
                    var filenameLen = br.ReadUInt16();
                    var extraFieldLen = br.ReadUInt16();
                    var fnBytes = br.ReadBytes(filenameLen);
                    var filename = System.Text.Encoding.UTF8.GetString(fnBytes);
                    br.BaseStream.Seek(extraFieldLen, SeekOrigin.Current);
                    // An oversized compressed size ends the whole walk rather than skipping one
                    // entry.
                    if (compressedSize > int.MaxValue) // > 2GB = fail
                        break;

                    // A skipped entry is passed over with its data, so the next read is the next
                    // local header.
                    if ((flags & (ushort) ProhibitedFlags) > 0 || !validCompressionMethod ||
                        uncompressedSize > int.MaxValue) // > 2GB = fail
                    {
                        br.BaseStream.Seek(compressedSize, SeekOrigin.Current);
                        continue;
                    }

                    var remainingInput = Math.Max(br.BaseStream.Length - br.BaseStream.Position, 0);
                    // The read is capped at what the stream still holds, so a truncated last entry
                    // yields the bytes that are present.
                    var data = br.ReadBytes((int) Math.Min(compressedSize, remainingInput));

                    if (compressionMethod == 0x0008)
                    {
                        byte[] decompressedData;
                        using (var sm = new DeflateStream(new MemoryStream(data, false), CompressionMode.Decompress, false))
                        using (var output = new MemoryStream())
                        {
                            var buffer = new byte[4096];
                            // Output is capped at the header's uncompressed size: with 10000
                            // declared, the reads take at most 4096, 4096 and 1808 bytes, and a
                            // stream that ends sooner gives a shorter array.
                            var remaining = (int) uncompressedSize;

                            // this is a known area that throws a few exceptions 
                            // when reading data (corrupt streams, etc.).
                            // we're just going to stop processing when this happens.
                            try
                            {
                                int read;
                                while (remaining > 0 &&
                                       (read = sm.Read(buffer, 0, Math.Min(buffer.Length, remaining))) > 0)
                                {
                                    output.Write(buffer, 0, read);
                                    remaining -= read;
                                }
                            }
                            catch (InvalidDataException)
                            {
                                // Corrupt Deflate data ends the whole enumeration here, so neither
                                // this entry nor any later one is yielded.
                                break;
                            }

                            decompressedData = output.ToArray();
                        }

                        yield return new UnzippedFile
                        {
                            Filename = filename,
                            Data = decompressedData,
                        };
                    }
                    else // stored
                    {
                        yield return new UnzippedFile
                        {
                            Filename = filename,
                            Data = data,
                        };
                    }
                }
            }
        }
    }

    public class UnzippedFile
    {
        /// <summary>
        /// Decoded as UTF-8 from the local header whatever the UTF-8 flag bit says.
        /// </summary>
        public string Filename;
        public byte[] Data;
    }
}

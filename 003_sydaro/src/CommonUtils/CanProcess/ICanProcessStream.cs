using System.IO;

namespace Sydaro.CommonUtils.CanProcess
{

    /// <summary>
    /// Complete abstraction of the Stream interface utilized in the MLFile Scanning process.
    /// 
    /// Provide an interface definition for a common byte input to ML Feature Extraction framework.
    /// This class is generally a wrapper around the FileStream or MemoryStream common across MScan
    /// but can be easily extended to the more broadly available Stream interface reading services
    /// from a database, network, or other source that required open to support broad scanning use agent.
    /// </summary>
    public interface ICanProcessStream
    {
        /// <summary>
        /// Used by BinaryCursorReader
        /// </summary>
        long Read( byte[] bytes, int offset, int length );

        /// <summary>
        /// Used by BinaryCursorReader
        /// </summary>
        long Position { get; set; }

        /// <summary>
        /// Probes assume Seek with SeekOrigin.Current moves relative to Position, as Stream does.
        /// </summary>
        long Seek( long offset, SeekOrigin origin );

        /// <summary>
        /// BasicParse checks both lengths: the PDF read limit and the PE minimum use StreamLength,
        /// while the Mach-O minimum and the PE pointer bounds use FileLength.
        /// </summary>
        long FileLength { get; }

        long StreamLength { get; }

        bool CanSeek { get; }

        bool CanRead { get; }

        bool CanWrite { get; }

        byte ReadByte();
        ulong ReadUInt64();
        long ReadInt64();
        /// <summary>
        /// BasicParse compares these multi-byte reads against little-endian constants such as
        /// 0x5A4D for "MZ", so implementations must decode in little-endian order.
        /// </summary>
        uint ReadUInt32();
        int ReadInt32();
        ushort ReadUInt16();
        short ReadInt16();
    }
}

/*
 * Holds what a first-page probe of a stream found: the stream's total length, how many bytes were
 * read, and every parser type that qualified, in the order they were added.
 */
using sydaro.enumerations;
using System.Collections.Generic;

namespace sydaro.sacci
{
    /// <summary>
    /// What ParseUtil.getFileFacts found in the first page of a stream.
    /// </summary>
    public class FileFacts
    {
        private long m_fileLength;
        private int m_bytesRead;
        /// <summary>
        /// This list is created once and never replaced, so getQualifiedTypes hands out the same
        /// live list. A caller that changes it changes these facts, and adding a type twice keeps
        /// both entries.
        /// </summary>
        private readonly List<FileType.PARSER> m_qualifiedTypes = new List<FileType.PARSER>();

        public void setFileLength(long fileLength)
        {
            m_fileLength = fileLength;
        }

        public long getFileLength()
        {
            return m_fileLength;
        }

        public void setBytesRead(int bytesRead)
        {
            m_bytesRead = bytesRead;
        }

        public int getBytesRead()
        {
            return m_bytesRead;
        }

        public void addQualifiedType(FileType.PARSER type)
        {
            m_qualifiedTypes.Add(type);
        }

        public List<FileType.PARSER> getQualifiedTypes()
        {
            return m_qualifiedTypes;
        }
    }
}

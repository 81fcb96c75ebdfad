using sydaro.util;
using System;

namespace sydaro.parsers
{
	public class ParseResult
	{

        public ParseResult()
        { }

        /// <summary>
        /// Runs the setters, so a kind that does not implement IFileParser throws from the
        /// constructor.
        /// </summary>
        public ParseResult(ParseResult.ValidationStatus status, ParseResult.StatusCause cause, string message, Type kind)
        {
            setStatus(status);
            setCause(cause);
            setMessage(message);
            setParserKind(kind);
        }

        //latch onto these while parsing as needed
        private string m_message = "";
        /// <summary>
        /// The message starts empty, and the status stays NOT_SET until a setter runs.
        /// </summary>
        private ParseResult.ValidationStatus m_status;
        private ParseResult.StatusCause m_cause;
        private Type m_kind;

        //stored to save on compute
        private byte[] m_sha256 = null;

        public void setStatus(ParseResult.ValidationStatus status)
        {
            m_status = status;
        }

        public void setCause(ParseResult.StatusCause cause)
        {
            m_cause = cause;
        }

        public void setMessage(string message)
        {
            m_message = message;
        }

        /// <summary>
        /// Sets the sha256, but only once: cannot change once it is set.
        /// </summary>
        /// <param name="sha256"></param>
        public void setSHA256(byte[] sha256)
        {
            // Write-once: setting the same bytes again is accepted, while a different hash throws.
            // Passing null while unset leaves it unset.
            if (m_sha256 != null)
            {
                if (!ByteUtils.byteArrayCompare(sha256, m_sha256))
                {
                    throw new Exception("Attempted to change ParseResult SHA256 to different SHA");
                }
            }
            else
            {
                m_sha256 = sha256;
            }
        }

        /// <summary>
        /// This sets the Class type to reference when the request object came in.
        /// The typeof() object should be used (e.g. typeof(MachineParserV2))
        /// </summary>
        /// <param name="kind"></param>
        public void setParserKind(Type kind)
        {
            // The interface is looked up by name. A null kind throws before this check.
            if (kind.GetInterface("IFileParser") == null)
            {
                throw new Exception("Type of Parser must implement IFileParser Interface");
            }

            m_kind = kind;
        }

        /// <summary>
        /// retrieves the status level
        /// </summary>
        public ParseResult.ValidationStatus getStatus()
        {
            return m_status;
        }

        /// <summary>
        /// retrieves the cause, as appropriate given the status
        /// </summary>
        public ParseResult.StatusCause getCause()
        {
            return m_cause;
        }

        /// <summary>
        /// retrieves the human readable message, as appropriate given the status and cause
        /// </summary>
        public string getMessage()
        {
            return m_message;
        }


        /// <summary>
        /// Gets the Parser class, so dynamic instantiation can be done prior to Parse.
        /// e.g.  ParseResult.getParserKind().newInsance() to get IFileParser interface
        /// </summary>
        public Type getParserKind()
        {
            return m_kind;
        }

        /// <summary>
        /// Method to see if a SHA256 hash was discovered.
        /// Will return NULL if FilePaser.BEHAVIOUR did not ask for it.
        /// </summary>
        public byte[] getSHA256()
        {
            // Null until setSHA256 stores a hash.
            return m_sha256;
        }

        /// <summary>
        /// Provides the cause, if one is known, when a FAILED condition is met.
        /// </summary>
        [Flags]
        public enum StatusCause : long
        {
            /// <summary>
            /// Only applicable when parse was successful.
            /// </summary>
            NONE = 0,

            //GENERIC Causes
            //1s only, if possible...
            UNKNOWN = 1,
            /// <summary>
            /// These are powers of two, so several causes combine in one Flags value. For example,
            /// CORRUPT_HEADERS | FILE_IS_NE is 20.
            /// </summary>
            FILE_IS_HXS = 2,
            CORRUPT_HEADERS = 4,
            FILE_IS_OCA = 8,
            FILE_IS_NE = 16,
            FILE_IS_EFI_IMAGE = 32,
            FILE_IS_NON_OFFICE = 64,            

            // File Type specific info, if known.
            NO_TARGETS_FOUND = 128,
        }

        /// <summary>
        /// Provides status-level flags for use in upstream operations.
        /// e.g.  marking file as malware if parser says it has problems.
        /// This also will have consequences on the use of getParsedFile,
        /// as the data result will still be returned, but may not be complicit
        /// with the format (e.g. PE file is rejected for issues with the headers.)
        /// </summary>
        public enum ValidationStatus
        {
            /// <summary>
            /// This is the default, and should never occur.
            /// </summary>
            NOT_SET = 0,
            /// <summary>
            /// Will be returned when the process could not complete successfully
            /// </summary>
            ERROR,
            /// <summary>
            /// Will be returned when the process succeeded.
            /// </summary>
            OK
        }


    }

}

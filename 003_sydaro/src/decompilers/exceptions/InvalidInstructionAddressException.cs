/*
 * Declares an exception whose only data is the message passed to Exception.
 */
using System;

namespace sydaro.decompilers.exceptions
{
    public class InvalidInstructionAddressException : Exception
    {
        public InvalidInstructionAddressException(string message) : base(message)
        {
        }
    }
}

using System;

namespace sydaro.enumerations.Streams
{
    /// <summary>
    /// What StreamsUtil.checkStream found; OK when every requested check passed.
    /// </summary>
    public enum STATE
    {
        OK = 0,
        ERROR_NULL,
        ERROR_WRITE_ONLY,
        ERROR_EMPTY,
        ERROR_AT_EOS,
        ERROR_READ_ONLY
    }

    /// <summary>
    /// The access a caller needs from a stream; READ | WRITE asks for both.
    /// </summary>
    [Flags]
    public enum MODE
    {
        READ = 1,
        WRITE = 2
    }
}

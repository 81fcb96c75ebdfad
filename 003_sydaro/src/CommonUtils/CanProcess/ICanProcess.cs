/*
 * Defines combinable capability flags and the interface whose CanProcess overloads report them for
 * a stream.
 */
using System;
using System.Collections.Generic;

namespace Sydaro.CommonUtils.CanProcess
{
    [Flags]
    public enum CanProcessResult : ulong
    {
        None = 0x00,
        CanParse = 0x01,
        CanScore = 0x02,
        CanExplain = 0x04,
        OutputIsFeatures = 0x100,
        OutputIsScore = 0x200,
        OutputIsExplain = 0x400,
        /// <summary>
        /// Covers bits 8 to 27: all OutputIs flags, none of the Can bits.
        /// </summary>
        OutputIsMask = 0x0FFFFF00
    }


    public interface ICanProcess
    {
        CanProcessResult CanProcess( ICanProcessStream stream, IDictionary<string, object> details );
        CanProcessResult CanProcess( ICanProcessStream stream );
    }

}

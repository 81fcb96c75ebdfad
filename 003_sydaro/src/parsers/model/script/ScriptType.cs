/*
 * Bit flags, so one value can mark several script languages together.
 */
using System;

namespace sydaro.parsers.model.script
{
    [Flags]
    public enum ScriptType
    {
        None = 0x00,
        Powershell = 0x01,
        Python = 0x02,
        Javascript = 0x04,
    }
}

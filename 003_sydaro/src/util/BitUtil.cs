/*
 * Flag tests on boxed values, with the value's type passed separately. UInt64 is the only type
 * handled; any other type throws NotImplementedException. Both value and flags must be boxed
 * ulongs, since unboxing a boxed int as UInt64 throws InvalidCastException.
 */
using System;
using System.Linq;

namespace sydaro.util
{
    public static class BitUtil
    {
        public static readonly Type type_ulong = typeof(UInt64);

        /// <summary>
        /// Clears each given flag from the value and returns true if nothing is left. The flags
        /// need not be set themselves: value 0b0101 with flags 0b0001 and 0b0100 gives true, and
        /// with only 0b0001 it leaves 0b0100 and gives false.
        /// </summary>
        public static bool noOtherBitsAreSet(Object value, Type type, params Object[] flagsToCheck)
        {
            if (flagsToCheck.Length == 0)
            {
                throw new ArgumentException("No flagsToCheck received");
            }

            if (type.Equals(type_ulong))
            {
                UInt64 val = (UInt64)value;
                // Cast unboxes each element, so a flag that is not a boxed ulong throws here.
                foreach (UInt64 flag in flagsToCheck.Cast<UInt64>())
                {
                    val &= ~flag;
                }
                return val == 0;
            }
            else
            {
                throw new NotImplementedException("Need to implement for type " + type.ToString());
            }
        }

        /// <summary>
        /// True only if every flag passes bitIsSet; the first failure returns false.
        /// </summary>
        public static bool bitsAreSet(Object value, Type type, params Object[] flagsToCheck)
        {
            if (flagsToCheck.Length == 0)
            {
                throw new ArgumentException("No flagsToCheck received");
            }

            if (type.Equals(type_ulong))
            {
                foreach (Object flagToCheck in flagsToCheck)
                {
                    if (!bitIsSet(value, type, flagToCheck))
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                throw new NotImplementedException("Need to implement for type " + type.ToString());
            }
        }

        public static bool bitIsSet(Object value, Type type, Object flagsToCheck)
        {
            if (type.Equals(type_ulong))
            {
                UInt64 bits = (UInt64)value;
                UInt64 flag = (UInt64)flagsToCheck;
                // A multi-bit flag needs all of its bits set, e.g. value 0b0110 with flag 0b0011
                // gives false. A zero flag always gives true.
                return (bits & flag) == flag;
            }
            else
            {
                throw new NotImplementedException("Need to implement for type " + type.ToString());
            }
        }
    }
}

/*
 * Formats a byte count in a chosen unit by dividing by 1024 raised to the unit's position, e.g.
 * 1536 as KB gives "1.50 KB".
 */
using System;

using Rhino;

namespace TELSAZO.Palette.Extensions
{
    public static class Int64_ExtensionMethods
    {
        public enum SizeUnits
        {
            Byte, KB, MB, GB, TB, PB, EB, ZB, YB
        }

        public static string ToMemorySize(this Int64 value, SizeUnits unit)
        {
            return string.Format("{0} {1}", (value / Math.Pow(1024, (Int64)unit)).ToString("0.00"), unit);
        }
    }
}

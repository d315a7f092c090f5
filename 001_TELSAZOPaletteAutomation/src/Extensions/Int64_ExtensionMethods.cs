/*
 * Formats a byte count as text in a chosen binary unit.
 */
using System;

namespace TELSAZO.Palette.Automation.Extensions
{
    public static class Int64_ExtensionMethods
    {
        public enum SizeUnits
        {
            Byte, KB, MB, GB, TB, PB, EB, ZB, YB
        }

        public static string ToMemorySize(this Int64 value, SizeUnits unit)
        {
            // KB is enum position 1, so 1536 becomes 1536/1024 = 1.5, giving "1.50 KB".
            return string.Format("{0} {1}", (value / Math.Pow(1024, (Int64)unit)).ToString("0.00"), unit);
        }
    }
}

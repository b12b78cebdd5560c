using System;
using System.Linq;

namespace Brimeto.Notelib
{
    public static class NLConstants
    {
        // Marks a value that was never measured or set.
        internal const double MissingValue = -9.99E+27;

        public static bool AreAnyMissingValue(double[] values)
        {
            return values.Any(v => v == MissingValue);
        }
    }

    public static class NLFormat
    {
        // Radians to decimal degrees; a missing value stays missing.
        public static double GeodRadToHr(double radians)
        {
            return radians == NLConstants.MissingValue ? radians : radians * 180.0 / Math.PI;
        }
    }
}

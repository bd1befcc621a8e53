using System;

namespace Encore.Utilities
{
    /// <summary>
    /// The 32-bit time value of the binary layout: whole seconds since 1970-01-01 00:00:00, taken
    /// from the wall-clock time as it is, with no time zone conversion.
    /// </summary>
    public static class Conversions
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0);

        public static DateTime CtimeStructureToDateTime(this uint ctime)
        {
            return Epoch.AddSeconds(ctime);
        }

        /// <summary>
        /// Fractions of a second are dropped, so 12:00:00.9 is stored as 12:00:00.
        /// </summary>
        public static uint DateTimeToCtimeStructure(this DateTime dateTime)
        {
            return (uint)(dateTime - Epoch).TotalSeconds;
        }
    }
}

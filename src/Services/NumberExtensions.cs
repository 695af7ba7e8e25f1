/*
 * Converts byte counts to megabytes and fractions to whole percentages.
 */
using System;

namespace SolsaVels.Profiler.Client.Services
{
    public static class NumberExtensions
    {
        /// <summary>
        /// A double constant keeps the division fractional: 1,572,864 bytes gives 1.5.
        /// </summary>
        const double BytesInMegabyte = 1024 * 1024;

        public static double Megabytes(this int integer)
        {
            return integer / BytesInMegabyte;
        }

        public static double Megabytes(this double @double)
        {
            return @double / BytesInMegabyte;
        }

        public static double Percent(this double @double)
        {
            // Math.Round rounds halves to even by default, so 0.125 gives 12, not 13.
            return Math.Round(@double*100.0);
        }
    }
}

/*
 * Defines three unit label constants and one static list that holds them in the order Decimal,
 * meters, feet.
 */
using System.Collections.Generic;

namespace Common.Constants
{
    public class VPUnits
    {
        public const string Decimal = "Decimal";
        public const string MeterPerNanoSecond = "m/µs";
        public const string FeetPerNanoSecond = "f/µs";

        public static readonly List<string> VpUnits = new List<string> {Decimal, MeterPerNanoSecond, FeetPerNanoSecond};
    }
}

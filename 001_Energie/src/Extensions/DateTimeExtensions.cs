using System;

namespace Energie.Extensions
{
    public static class DateTimeExtensions
    {
        public static long FromLocalTimeToJavaTicks(this DateTime dt)
        {
            var javaEpochOffsetTicks = new DateTime(1970, 1, 1).Ticks;

            // Ticks ignore Kind, so local wall-clock time counts as UTC; 10000 ticks per
            // millisecond, truncated: 15000 ticks gives 1.
            return (dt.Ticks - javaEpochOffsetTicks)/10000;
        }
    }
}

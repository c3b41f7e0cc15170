using System;

namespace Energie.Extensions
{
    public static class DateTimeExtensions
    {
        public static long FromLocalTimeToJavaTicks(this DateTime dt)
        {
            var javaEpochOffsetTicks = new DateTime(1970, 1, 1).Ticks;

            // Local time goes to UTC first, as Java ticks count from 1970 UTC; 10000 ticks per
            // millisecond, truncated: 15000 ticks gives 1.
            return (dt.ToUniversalTime().Ticks - javaEpochOffsetTicks)/10000;
        }
    }
}

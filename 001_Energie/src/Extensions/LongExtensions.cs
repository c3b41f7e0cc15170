/*
 * Turns a count of Java milliseconds since 1970 UTC into a local DateTime.
 */
using System;

namespace Energie.Extensions
{
	public static class LongExtensions
	{
		public static DateTime FromJavaTicksToLocalTime (this long javaTicks)
		{
			var javaEpochOffsetTicks = new DateTime (1970, 1, 1).Ticks;

			// The result has unspecified kind, which ToLocalTime reads as UTC.
			var dt = new DateTime (javaEpochOffsetTicks + (javaTicks * 10000));
			
			return dt.ToLocalTime ();
		}
	}
}

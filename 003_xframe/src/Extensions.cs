using System;
using System.Threading.Tasks;

namespace xframe
{
	public static class Extensions
	{
		/// <summary>
		/// Starts the task without waiting for it.
		/// </summary>
		public static void DoNotAwait (this Task task)
		{
		}

		/// <summary>
		/// Unix seconds to local time.
		/// </summary>
		public static DateTime ToLocalDateTime (this long unixSeconds)
		{
			return DateTimeOffset.FromUnixTimeSeconds (unixSeconds).LocalDateTime;
		}
	}
}

using System;

namespace GalraLin.Common
{
	public class NZDateTime
	{
		private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Milliseconds since the UTC epoch.
		/// </summary>
		public static long GetMilliSeconds(DateTime time)
		{
			return (long)(time.ToUniversalTime() - epoch).TotalMilliseconds;
		}
	}
}

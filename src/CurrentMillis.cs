/*
 * Keeps a Unix-epoch millisecond clock and the offset between it and the newest server time it has
 * been given; a server time older than the stored one is ignored.
 */
using System;

internal static class CurrentMillis
{
	private static readonly DateTime Jan1St1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static long Millis => (long)(DateTime.UtcNow - Jan1St1970).TotalMilliseconds;

	private static long currentServerTime { get; set; }

	private static long timeDifferencesWithServer { get; set; }

	public static long CurrentServerTime
	{
		set
		{
			if (value < currentServerTime)
			{
				return;
			}
			currentServerTime = value;
			// The offset is local minus server. For example, a local time of 1000 and a server
			// time of 900 gives 100, which is positive when the local clock runs ahead.
			timeDifferencesWithServer = Millis - value;
		}
	}

	public static long TimeDifferencesWithServer => timeDifferencesWithServer;
}

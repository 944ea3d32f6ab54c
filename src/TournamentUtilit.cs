using System;

public static class TournamentUtilit
{
    private static readonly DateTime Jan1St1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Unix milliseconds to local time, which callers compare with DateTime.Now.
    /// </summary>
    public static DateTime ConvertUnixTime(long millis)
    {
        return Jan1St1970.AddMilliseconds(millis).ToLocalTime();
    }
}

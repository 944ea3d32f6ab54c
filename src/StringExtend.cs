using System.Globalization;

public static class StringExtend
{
    /// <summary>
    /// A money amount rounded to at most the given decimals, without trailing zeros: 12.50 gives
    /// "12.5".
    /// </summary>
    public static string Amount(this float value, int decimals = 2)
    {
        return value.ToString("0." + new string('#', decimals), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Seconds as minutes and seconds: 65 gives "1:05". Time already past shows "0:00".
    /// </summary>
    public static string GetTimerString(this int seconds)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }
        return (seconds / 60) + ":" + (seconds % 60).ToString("00");
    }

    /// <summary>
    /// The Russian plural form for a count: one for 1, 21, 31..., few for 2-4, 22-24...,
    /// many for the rest and for 11-14.
    /// </summary>
    public static string GetDeclension(this int number, string one, string few, string many)
    {
        int n = System.Math.Abs(number) % 100;
        if (n >= 11 && n <= 14)
        {
            return many;
        }
        switch (n % 10)
        {
            case 1:
                return one;
            case 2:
            case 3:
            case 4:
                return few;
            default:
                return many;
        }
    }
}

/*
 * Converts between seconds since the Unix epoch and DateTime values. setDateTimeValue parses such
 * a count from text and treats a 'UTC' prefix as a request to convert the result to local time.
 */
using System;

public static class DateTimeHelper
{
    public static DateTime FromUnixTime(long unixTime)
    {
        DateTime UTCTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        UTCTime.ToLocalTime();
        return UTCTime.AddSeconds(unixTime);
    }

    public static DateTime FromUTCTimeStamp(long unixTime)
    {
        var _dateTimeUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        _dateTimeUtc = _dateTimeUtc.AddSeconds(unixTime);
        _dateTimeUtc = _dateTimeUtc.ToLocalTime();
        return _dateTimeUtc;
    }

    public static long ToUnixTime(DateTime date)
    {
        DateTime dt = DateTime.SpecifyKind(date, DateTimeKind.Local);
        DateTime baseDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
        // Both sides are treated as local, so the result counts wall-clock seconds; one day after
        // the local epoch gives 86400.
        return Convert.ToInt64((dt - baseDate).TotalSeconds);
    }
    
    public static DateTime? setDateTimeValue(string time, DateTime? adDate)
    {
        // A null time throws here. An empty string returns adDate unchanged, and Convert.ToInt32
        // below limits values to the int range and throws FormatException on non-numeric text.
        if (time.StartsWith("UTC"))
        {
            time = time.Replace("UTC", "");
            adDate = FromUTCTimeStamp(Convert.ToInt32(time));
        }
        else if (time != "")
        {
            adDate = FromUnixTime(Convert.ToInt32(time));
        }

        return adDate;
    }

}

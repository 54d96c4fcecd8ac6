/*
 * Formats a TimeSpan through DateTime format strings, prefixing a minus sign for negative spans.
 */
using System;

public static class DateTimeExtensions
{
	public static string ToString(this TimeSpan timeSpan, string format)
	{
		long ticks = timeSpan.Ticks;
		string sign = string.Empty;
		if (ticks < 0)
		{
			sign = "-";
			ticks = -ticks;
		}

		return sign + new DateTime(ticks).ToString(format);
	}
}

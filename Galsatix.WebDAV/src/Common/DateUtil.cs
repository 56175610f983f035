/*
 * Converts dates to and from RFC 1123 ("r") and sortable ("s") strings. Formatting converts to UTC
 * first, and parsed values are passed through ToLocalTime.
 */
using System;

namespace Galsatix.WebDAV.Common
{
	internal class DateUtil
	{
		public static string GetHttpDate(DateTime dateTime)
		{
			return dateTime.ToUniversalTime().ToString("r");
		}

		public static string GetISODate(DateTime dateTime)
		{
			return dateTime.ToUniversalTime().ToString("s");
		}

		public static DateTime ParseISODate(string date)
		{
			return DateTime.ParseExact(date, "s", null).ToLocalTime();
		}

		public static DateTime ParseHttpDate(string date)
		{
			return DateTime.ParseExact(date, "r", null).ToLocalTime();
		}
	}
}

using System;

namespace Galsatix.WebDAV.Common
{
	internal class StringUtil
	{
		public static bool IsEqual(string str1, string str2)
		{
			return IsEqual(str1, str2, true, true);
		}

		public static bool IsEqual(string str1, string str2, bool ignoreCase, bool trim)
		{
			if (trim)
			{
				if (str1 != null) str1 = str1.Trim();
				if (str2 != null) str2 = str2.Trim();
			}
			if (str1 == null && str2 == null) return true; else if (str1 == null || str2 == null) return false; else return String.Compare(str1, str2, ignoreCase) == 0;
		}

		public static bool IsNullOrEmpty(string str)
		{
			return str == null || str.Length == 0 || str.Trim().Length == 0;
		}
	}
}

using System;

namespace Galsatix.WebDAV.Common
{
	/// <summary>
	/// This class provides basic string utilitity functions
	/// </summary>
	internal class StringUtil
	{
		/// <summary>
		/// This method checks whether the given object is null or empty after trimming.
		/// </summary>
		/// <param name="value">Any string</param>
		/// <returns>True if the string is null or empty</returns>
		public static bool IsNullOrEmpty(string value)
		{
			// Whitespace-only input counts as empty here, unlike String.IsNullOrEmpty.
			return value == null || value.Trim().Length == 0;
		}

		/// <summary>
		/// This method checks if to strings are both equal or null.
		/// The string's cases will be ignored (if ignoreCase is true) and leading and trailing whitespace will be removed (if trim is true). 
		/// </summary>
		/// <param name="val1">String value to compare</param>
		/// <param name="val2">String value to compare</param>
		/// <returns>Returns true if the strings are null or equal</returns>
		public static bool IsEqual(string val1, string val2)
		{
			// The defaults trim and ignore case, so " Abc" equals "abc".
			return IsEqual(val1, val2, true, true);
		}

		/// <summary>
		/// This method checks if to strings are both equal or null.
		/// The string's cases will be ignored (if ignoreCase is true) and leading and trailing whitespace will be removed (if trim is true). 
		/// </summary>
		/// <param name="val1">String value to compare</param>
		/// <param name="val2">String value to compare</param>
		/// <param name="ignoreCase">Whether to ignore the case</param>
		/// <param name="trim">Whether to trim the strings</param>
		/// <returns>Returns true if the strings are null or equal</returns>
		public static bool IsEqual(string val1, string val2, bool ignoreCase, bool trim)
		{
			// shortcut
			if (val1 == null && val2 == null) return true;
			// Exactly one null is never equal to anything.
			if (val1 == null || val2 == null) return false;

			// case convert
			string v1 = ignoreCase ? val1.ToLower() : val1;
			// ToLower uses the current culture, so case folding can vary with the thread culture.
			string v2 = ignoreCase ? val2.ToLower() : val2;

			// trim
			v1 = trim ? v1.Trim() : v1;
			v2 = trim ? v2.Trim() : v2;

			// check
			return v1.Equals(v2);
		}

		/// <summary>
		/// This method strips a string from the start of another string.
		/// </summary>
		/// <param name="value">The string the strip</param>
		/// <param name="strip">The string to strip from the start of the first string</param>
		/// <returns>The first string without the start piece (if applicable)</returns>
		public static string StripFromStart(string value, string strip)
		{
			// shortcut
			if (value == null || strip == null || value.Length < strip.Length) return value;
			// IsEqual trims and ignores case, so value " ABC " with strip "abc" returns "" here,
			// although the prefix test below would not match it.
			if (IsEqual(value, strip)) return "";

			// strip
			if (value.ToLower().StartsWith(strip.ToLower()))
			{
				// The prefix test ignores case but does not trim, and the remainder keeps its
				// original casing: "FooBar" with strip "foo" gives "Bar".
				return value.Substring(strip.Length);
			}
			return value;
		}

		/// <summary>
		/// This method strips a string from the end of another string.
		/// </summary>
		/// <param name="value">The string to strip</param>
		/// <param name="strip">The string to strip from the end of the first string</param>
		/// <returns>The first string without the end piece (if applicable)</returns>
		public static string StripFromEnd(string value, string strip)
		{
			// shortcut
			if (value == null || strip == null || value.Length < strip.Length) return value;
			if (IsEqual(value, strip)) return "";

			// strip
			if (value.ToLower().EndsWith(strip.ToLower()))
			{
				// The suffix test ignores case: "FooBar" with strip "BAR" gives "Foo".
				return value.Substring(0, value.Length - strip.Length);
			}
			return value;
		}

        /// <summary>
        /// This method returns all text in the given value prior to the one specified.
        /// </summary>
        /// <param name="value">The string to strip</param>
        /// <param name="after">The string value that at strip from</param>
        /// <returns>The first string without the after piece (if applicable)</returns>
        public static string StripEverythingAfter(string value, string after)
        {
            // shortcut
            if (value == null || after == null || value.Length < after.Length) return value;
            // This is the first case-insensitive match. "a/b/c" with after "/" gives "a", and an
            // empty after matches at index 0 and gives "".
            int beginAt = value.ToLower().IndexOf(after.ToLower());
            if (beginAt < 0) return value;
            if (beginAt == 0) return "";

            // strip
            return value.Substring(0, beginAt);
        }
    }
}

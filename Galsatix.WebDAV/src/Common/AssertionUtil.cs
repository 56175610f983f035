/*
 * Provides argument guards that throw ArgumentException with the given message when a condition
 * fails, an object is null, or a string is null or empty.
 */
using System;

namespace Galsatix.WebDAV.Common
{
	internal class AssertionUtil
	{
		public static void Assert(bool condition, string message)
		{
			if (!condition) throw new ArgumentException(message);
		}
		
		public static void AssertNotNull(object obj, string message)
		{
			Assert(obj != null, message);
		}
		
		public static void AssertNotNullOrEmpty(string text, string message)
		{
			Assert(!StringUtil.IsNullOrEmpty(text), message);
		}
	}
}

/*
 * Provides static helpers for string arrays such as resource paths: slicing, appending, converting
 * from an ArrayList, membership tests and element-wise comparison.
 */
using System;
using System.Collections;

namespace Galsatix.WebDAV.Common
{
	internal class ArrayUtil
	{
		/// <summary>
		/// endIndex is exclusive: {"a","b","c"} with 0 and 2 gives {"a","b"}.
		/// </summary>
		public static string[] GetSubArray(string[] array, int startIndex, int endIndex)
		{
			// An empty array throws even when startIndex equals endIndex. Callers must rule out
			// empty paths first, as the commands do with their Length checks before taking a
			// parent path.
			if (array == null || array.Length == 0) throw new System.ArgumentException("An array length > 0 is required.");
			if (startIndex == endIndex) return new String[0];
			if (startIndex > endIndex) throw new System.ArgumentException("The startIndex must be <= the endIndex.");
			if (endIndex > array.Length) throw new System.ArgumentException("The endIndex is invalid.");
			String[] ret = new String[endIndex - startIndex];
			for (int i = startIndex; i < endIndex; i++) ret[i - startIndex] = array[i];
			return ret;
		}

		public static string[] AddToArray(string[] array, string value)
		{
			// Always returns a new array; the input array is never changed.
			if (array == null || array.Length == 0) return new String[] {value};
			String[] ret = new String[array.Length + 1];
			array.CopyTo(ret, 0);
			ret[array.Length] = value;
			return ret;
		}

		public static string[] GetArray(ArrayList arrayList)
		{
			if (arrayList == null || arrayList.Count == 0) return new String[0];
			String[] ret = new String[arrayList.Count];
			arrayList.CopyTo(ret);
			return ret;
		}

		public static bool ArrayContainsValue(string[] array, string value)
		{
			if (array == null || array.Length == 0) return false;
			foreach (String s in array) if (StringUtil.IsEqual(s, value)) return true;
			return false;
		}

		public static bool IsEqual(string[] array1, string[] array2)
		{
			// Passes true for both the ignoreCase and trim flags.
			return IsEqual(array1, array2, true, true);
		}

		public static bool IsEqual(string[] array1, string[] array2, bool ignoreCase, bool trim)
		{
			// Two null arrays count as equal; one null array never equals another array.
			if (array1 == null && array2 == null) return true;
			if (array1 == null || array2 == null) return false;
			if (array1.Length != array2.Length) return false;
			for (int i = 0; i < array1.Length; i++) if (!StringUtil.IsEqual(array1[i], array2[i], ignoreCase, trim)) return false;
			return true;
		}
	}
}

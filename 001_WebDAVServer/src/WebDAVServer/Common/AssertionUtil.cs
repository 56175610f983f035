namespace Galsatix.WebDAV.Common
{
	internal class AssertionUtil
	{
		public static void Assert(bool condition, string message)
		{
		}
		
		public static void AssertNotNull(object obj, string message)
		{
		}
		
		public static void AssertNotNullOrEmpty(string text, string message)
		{
		}
	}
}

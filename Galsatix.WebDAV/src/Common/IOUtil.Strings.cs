/*
 * Reads a whole stream into a string and writes a string out as bytes. When no encoding is given,
 * reading uses StreamReader's default and writing uses UTF-8.
 */
using System.IO;
using System.Text;

namespace Galsatix.WebDAV.Common
{
	internal partial class IOUtil
	{
		public static string ReadStringFromStream(Stream inputStream)
		{
			return ReadStringFromStream(inputStream, null);
		}

		public static string ReadStringFromStream(Stream inputStream, Encoding encoding)
		{
			AssertionUtil.AssertNotNull(inputStream, "An inputStream is required.");
			// With no encoding given, StreamReader decodes as UTF-8 unless a byte-order mark
			// indicates otherwise.
			StreamReader reader = encoding == null ? new StreamReader(inputStream) : new StreamReader(inputStream, encoding);
			return reader.ReadToEnd();
		}

		public static void WriteStringToStream(Stream outputStream, string str)
		{
			WriteStringToStream(outputStream, str, null);
		}

		public static void WriteStringToStream(Stream outputStream, string str, Encoding encoding)
		{
			AssertionUtil.AssertNotNull(outputStream, "An outputStream is required.");
			AssertionUtil.AssertNotNull(str, "A str is required.");
			byte[] bytes = encoding == null ? Encoding.UTF8.GetBytes(str) : encoding.GetBytes(str);
			// Encoding.UTF8.GetBytes adds no byte-order mark, so the output matches the
			// charset="utf-8" content type the commands set.
			outputStream.Write(bytes, 0, bytes.Length);
		}
	}
}

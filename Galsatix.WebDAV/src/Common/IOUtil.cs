using System;
using System.Text;
using System.IO;

namespace Galsatix.WebDAV.Common
{
	/// <summary>
	/// This class provides io utility functions.
	/// </summary>
	internal partial class IOUtil
	{
		#region streams

		/// <summary>
		/// This method reads bytes from a stream.
		/// </summary>
		/// <param name="stream">The stream</param>
		/// <returns>The bytes</returns>
		public static byte[] ReadBytesFromStream(Stream stream)
		{
			AssertionUtil.AssertNotNull(stream, "A stream is required.");
			AssertionUtil.Assert(stream.CanRead, "A readable stream is required.");

			// max. buffer size is 32KB
			byte[] buffer = new byte[32 * 1024];
			int read;
			using (MemoryStream bufferedStream = new MemoryStream())
			{
				// Read may return fewer bytes than asked for, and only 0 means the end, so each
				// chunk is copied by its own count.
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					bufferedStream.Write(buffer, 0, read);
				}
				// ToArray copies only the bytes written. For example, 40000 bytes read as 32768 +
				// 7232 give a 40000-byte array.
				return bufferedStream.ToArray();
			}
		}

		/// <summary>
		/// This method writes bytes to a stream.
		/// </summary>
		/// <param name="stream">The stream</param>
		/// <param name="content">The content</param>
		public static void WriteBytesToStream(Stream stream, byte[] content)
		{
			AssertionUtil.AssertNotNull(stream, "A stream is required.");
			AssertionUtil.Assert(stream.CanWrite, "A writeable stream is required.");

			stream.Write(content, 0, content.Length);
		}

		#endregion

		/// <summary>
		/// Appends an entry as a new line to the text file at the given path (the file is created if needed).
		/// </summary>
		/// <param name="path">The path</param>
		/// <param name="entry">The entry</param>
		public static void WriteTextEntry(string path, string entry)
		{
			AssertionUtil.AssertNotNullOrEmpty(path, "A path is required.");
			AssertionUtil.AssertNotNullOrEmpty(entry, "An entry is required.");

			// The using block flushes and closes the file after every entry, so each line is on
			// disk when the method returns.
			using (StreamWriter w = File.Exists(path) ? File.AppendText(path) : File.CreateText(path))
			{
				w.WriteLine(entry);
			}
		}

		/// <summary>
		/// Checks if a path string can be used to create or append a file. If there are read/write permission 
		/// errors or if there is a invalid directory or filename, false is returned.
		/// </summary>
		/// <param name="path">The path to validate</param>
		/// <returns>True if the path is valid</returns>
        public static bool IsPathValid(string path)
		{
            // a null or empty string is always invalid
            if (StringUtil.IsNullOrEmpty(path)) return false;

            // simply open (or create if file does not exist) the relative file and close it again
            try
            {
                // OpenOrCreate makes an empty file when none exists, so a true result can leave a
                // new file behind. A missing folder or a bad name throws and gives false.
                FileStream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read);
                stream.Close();
            }
            catch (Exception)
            {
                // can't open stream
                return false;
            }
            return true;
        }
	}
}

using System;

namespace Galsatix.WebDAV
{
	/// <summary>
	/// This class represents a WebDAV file resource.
	/// </summary>
	public class FileResource : Resource
	{
		/// <summary>
		/// The mime content type.
		/// </summary>
		private string contentType;

		/// <summary>
		/// The actual content.
		/// </summary>
		private byte[] content;

		/// <summary>
		/// This is the base construcor for file resources.
        /// </summary>
        /// <param name="resourcePath">The resource path</param>
        /// <param name="created">The creation date</param>
        /// <param name="modified">The last modified date</param>
        /// <param name="properties">Any custom resource properties</param>
        /// <param name="contentType">Any mime content type</param>
        /// <param name="content">Any binary content</param>
		public FileResource(string[] resourcePath, DateTime created, DateTime modified, ResourceProperty[] properties, string contentType, byte[] content)
            : base(resourcePath, created, modified, properties)
		{
			// Going through the setters applies their defaults to constructor arguments too.
			ContentType = contentType;
			Content = content;
		}

		/// <summary>
		/// Gets and sets the resource mime content type.
		/// </summary>
		public string ContentType
		{
			get
			{
				return contentType;
			}
			set
			{
				// Null, empty and whitespace-only values all fall back to octet-stream, so the
				// getter never returns null or blank.
				contentType = Common.StringUtil.IsNullOrEmpty(value) ? "application/octet-stream" : value;
			}
		}

		/// <summary>
		/// Gets the resource content length.
		/// </summary>
		public long ContentLength
		{
			get
			{
				return content.Length;
			}
		}

		/// <summary>
		/// Gets and sets the resource content.
		/// </summary>
		public byte[] Content
		{
			get
			{
				return content;
			}
			set
			{
				// Null becomes an empty array, so ContentLength is 0 rather than throwing. The
				// array reference is stored, so later changes by the caller show through.
				content = value != null ? value : new byte[0];
			}
		}
	}
}

using System;

namespace Galsatix.WebDAV
{
	/// <summary>
	/// This class represents a WebDAV folder resource.
	/// </summary>
	public class FolderResource : Resource
	{
		/// <summary>
		/// The collection member resource paths.
		/// </summary>
		private string[] members;

		/// <summary>
		/// This is the base construcor for folder resources.
        /// </summary>
        /// <param name="resourcePath">The resource path</param>
        /// <param name="created">The creation date</param>
        /// <param name="modified">The last modified date</param>
        /// <param name="properties">Any custom resource properties</param>
        /// <param name="members">Any collection members</param>
		public FolderResource(string[] resourcePath, DateTime created, DateTime modified, ResourceProperty[] properties, string[] members)
            : base(resourcePath, created, modified, properties)
		{
			// The setter turns a null members argument into an empty array.
			Members = members;
		}

		/// <summary>
		/// Gets and sets the member resource paths.
		/// </summary>
		public string[] Members
		{
			get
			{
				return members;
			}
			set
			{
				// Null becomes an empty array, so Members is never null and can be enumerated
				// directly.
				members = value != null ? value : new string[0];
			}
		}
	}
}

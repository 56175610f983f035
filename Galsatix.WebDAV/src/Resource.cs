using System;

namespace Galsatix.WebDAV
{
	/// <summary>
	/// This class represents a WebDAV resource.
	/// </summary>
	public abstract class Resource
	{
		/// <summary>
		/// The creation date.
		/// </summary>
		private DateTime created;

		/// <summary>
		/// The modified date.
		/// </summary>
		private DateTime modified;

		/// <summary>
		/// The unique, absolute resource name.
		/// </summary>
		private string[] resourcePath;

		/// <summary>
		/// The resource properties.
		/// </summary>
		private ResourceProperty[] resourceProperties;

		/// <summary>
		/// This is the base construcor for all resources.
		/// </summary>
		/// <param name="resourcePath">The resource path</param>
		/// <param name="created">The creation date</param>
		/// <param name="modified">The last modified date</param>
		/// <param name="resourceProperties">Any custom resource properties</param>
		public Resource(string[] resourcePath, DateTime created, DateTime modified, 
            ResourceProperty[] resourceProperties )
		{
			// Setters are used so a null path throws ArgumentException here, and null properties
			// become an empty array.
			ResourcePath = resourcePath;
			Created = created;
			Modified = modified;
            ResourceProperties = resourceProperties;
		}

		/// <summary>
		/// Gets and sets the creation date.
		/// </summary>
		public DateTime Created
		{
			get
			{
				return created;
			}
			set
			{
				created = value;
			}
		}

		/// <summary>
		/// Gets the resource name derived from its path.
		/// </summary>
		public string Name
		{
			get
			{
				// An empty path has no last segment and yields "" as its name.
				if (resourcePath.Length <= 0) return "";
				// The name is the last segment: {"docs", "a.txt"} gives "a.txt".
				return resourcePath[resourcePath.Length-1];
			}
		}

		/// <summary>
		/// Gets and sets the modified date.
		/// </summary>
		public DateTime Modified
		{
			get
			{
				return modified;
			}
			set
			{
				modified = value;
			}
		}

		/// <summary>
		/// Gets and sets the resource path.
		/// </summary>
		public string[] ResourcePath
		{
			get
			{
				return resourcePath;
			}
			set
			{
				// Only null is rejected. An empty array is accepted and gives the empty Name.
				if (value == null) throw new ArgumentException("A ResourcePath is required.");
				resourcePath = value;
			}
		}

		/// <summary>
		/// Gets and sets resource properties.
		/// </summary>
		public ResourceProperty[] ResourceProperties
		{
			get
			{
				return resourceProperties;
			}
			set
			{
				// Null becomes an empty array, so ResourceProperties is never null.
				resourceProperties = value != null ? value : new ResourceProperty[0];
			}
		}
	}
}

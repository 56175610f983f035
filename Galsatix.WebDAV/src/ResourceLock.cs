using System;

namespace Galsatix.WebDAV
{
	/// <summary>
	/// This class represents a WebDAV lock. It can be either an 
	/// exclusive or shared main lock or an indirect collection member lock.
	/// </summary>
	[Serializable]
	public class ResourceLock
	{
		/// <summary>
		/// The resource path.
		/// </summary>
		private string[] resourcePath;

		/// <summary>
		/// The token.
		/// </summary>
		private string token;

		/// <summary>
		/// The owner.
		/// </summary>
		private string owner;

		/// <summary>
		/// Whether the deep parameters is true.
		/// </summary>
		private bool deep;

		/// <summary>
		/// Whether the lock is exclusive (or shared).
		/// </summary>
		private bool exclusive;

		/// <summary>
		/// The timeout.
		/// </summary>
		private long timeout;

		/// <summary>
		/// The static expires date.
		/// </summary>
		private DateTime expires = DateTime.MaxValue;

		/// <summary>
		/// This is the base constructor that takes all properties.
		/// </summary>
		/// <param name="resourcePath">The resource path</param>
		/// <param name="token">The token</param>
		/// <param name="owner">The owner</param>
		/// <param name="deep">The deep parameter</param>
		/// <param name="exclusive">The exclusive (or shared) parameter</param>
		/// <param name="timeout">The timeout</param>
		/// <param name="expires">The expires date</param>
		public ResourceLock(string[] resourcePath, string token, string owner, bool deep, bool exclusive, long timeout, DateTime expires)
		{
			// Each setter validates, so the constructor throws ArgumentException on a null path, a
			// null or empty token or owner, or a timeout of zero or less.
			ResourcePath = resourcePath;
			Token = token;
			Owner = owner;
			Timeout = timeout;
			Deep = deep;
			Exclusive = exclusive;
			Expires = expires;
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
				// An empty path array is accepted; only null is rejected.
				if (value == null)
				{
					throw new ArgumentException("A resourcepath is required.");
				}
				resourcePath = value;
			}
		}

		/// <summary>
		/// Simple get/set methods.
		/// </summary>
		public string Token
		{
			get
			{
				return token;
			}
			set
			{
				// Only null and empty are rejected, so a whitespace-only token is accepted.
				if (value == null || value.Length == 0)
				{
					throw new ArgumentException("A token is required.");
				}
				token = value;
			}
		}

		/// <summary>
		/// Simple get/set methods.
		/// </summary>
		public string Owner
		{
			get
			{
				return owner;
			}
			set
			{
				// A whitespace-only owner passes this check.
				if (value == null || value.Length == 0)
				{
					throw new ArgumentException("An owner is required.");
				}
				owner = value;
			}
		}

		/// <summary>
		/// Simple get/set methods.
		/// </summary>
		public bool Deep
		{
			get
			{
				return deep;
			}
			set
			{
				deep = value;
			}
		}

		/// <summary>
		/// Simple get/set methods.
		/// </summary>
		public bool Exclusive
		{
			get
			{
				return exclusive;
			}
			set
			{
				exclusive = value;
			}
		}

		/// <summary>
		/// Simple get/set methods.
		/// </summary>
		public long Timeout
		{
			get
			{
				return timeout;
			}
			set
			{
				// Zero is rejected along with negative values.
				if (value <= 0)
				{
					throw new ArgumentException("A timeout > 0 is required.");
				}
				timeout = value;
			}
		}

		/// <summary>
		/// Simple get/set methods.
		/// </summary>
		public DateTime Expires
		{
			get
			{
				return expires;
			}
			set
			{
				// Expires is stored without validation and is not derived from or checked against
				// Timeout, so the two values can disagree.
				expires = value;
			}
		}
	}
}

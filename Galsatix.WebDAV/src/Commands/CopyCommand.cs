using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV.Commands
{
	/// <summary>
	/// Implements the WebDAV COPY command.
	/// 
	/// http://www.ics.uci.edu/pub/ietf/webdav/protocol/rfc2518.txt
	/// </summary>
	internal class CopyCommand : Command
	{
		#region public methods section

		public override Response ExecuteCommand()
		{
			if (DestinationPath == null)
			{
				// no destination header was submitted
				return new Response((int)ResponseType.BadRequest);
			}

			// Copying onto itself is refused with 403.
			if (ArrayUtil.IsEqual(ResourcePath, DestinationPath))
			{
				// trying to write to source copy
				return new Response((int)ResponseType.Forbidden);
			}

			if (DestinationPath.Length == 0)
			{
				// Trying to overwrite root folder. Cant do that.
				return new Response((int)ResponseType.BadRequest);
			}

			// A destination inside the source, e.g. ["a"] to ["a","b"], would copy the folder into
			// itself.
			if (DestinationPath.Length > ResourcePath.Length && ArrayUtil.IsEqual(ResourcePath, ArrayUtil.GetSubArray(DestinationPath, 0, ResourcePath.Length)))
			{
				// trying to copy a folder into itself
				return new Response((int)ResponseType.Forbidden);
			}

			if (Resource == null)
			{
				// source doesn't exist
				return new Response((int)ResponseType.NotFound);
			}

			Resource destination = WebDAVEngine.GetResource(DestinationPath);
			// For a one-segment destination this is the root, [].
			Resource destinationParent = WebDAVEngine.GetResource(ArrayUtil.GetSubArray(DestinationPath, 0, DestinationPath.Length - 1));

			// The lock check comes before the Overwrite check, so a locked destination answers 423
			// even when Overwrite is F.
			if (destination != null && IsLocked(destination))
			{
				// if the destination is locked and owned by someone else, 423 - Locked
				return new Response((int)ResponseType.Locked);
			}
			else if (destination != null && !Overwrite)
			{
				// if the destination exists and overwrite flag is F, 412 - Precondition Failed
				return new Response((int)ResponseType.PreconditionFailed);
			}
			else if (destinationParent == null)
			{
				// if the destination's parent doesn't exist, 409 - Conflict
				return new Response((int)ResponseType.Conflict);
			}
			else if (destination == null && IsLocked(destinationParent))
			{
				// destination doesn't exist and its parent is locked and owned by someone else, 423 - Locked
				return new Response((int)ResponseType.Locked);
			}

			if (destination != null)
			{
				// The existing destination and its locks are removed first, so the copy replaces
				// it instead of merging. The same test also picks 204 over 201.
				DeleteResource(destination);
			}

			CopyResource(ResourcePath, DestinationPath);

			// 201 - Created, or 204 - No Content.
			return (destination != null)
			       	? new Response((int)ResponseType.NoContent)
			       	: new Response((int)ResponseType.Created);

		}
		#endregion
	}
}

/*
 * Handles a collection-creation request. It rejects the root, a missing parent, an existing target
 * or a lock. If the request body is not empty, it applies properties from it. It then stores a new
 * folder and answers Created.
 */
using System;
using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV.Commands
{
	internal class MkColCommand : Command
	{
        public override Response ExecuteCommand()
		{
			// not allowed to create new root folder
			if (ResourcePath.Length == 0) return new Response((int)ResponseType.Forbidden);

			// A one-segment path has the root as its parent, and the root is not looked up. For a
			// path {"a","b"}, the parent checked is {"a"}.
			if (ResourcePath.Length > 1)
			{
				string[] parentPath = ArrayUtil.GetSubArray(ResourcePath, 0, ResourcePath.Length - 1);
				Resource parent = WebDAVEngine.GetResource(parentPath);
				// parent resource must exist
				if (parent == null) return new Response((int)ResponseType.Conflict);
			}
			// resource must not already exist
			Resource existing = WebDAVEngine.GetResource(ResourcePath);
			if (existing != null) return new Response(HttpUtil.HTTP_STATUS_CODE_NOTALLOWED);

			// create the resource
			FolderResource folder = new FolderResource(ResourcePath, DateTime.Now, DateTime.Now, null, null);
			if (IsLocked(folder)) return new Response((int)ResponseType.Locked);
			string requestContent = IOUtil.ReadStringFromStream(HttpRequest.InputStream);
			// Properties are parsed only when the body is not empty. A body that cannot be applied
			// gives Unsupported Media Type, and nothing is stored.
			if (!StringUtil.IsNullOrEmpty(requestContent) && !SetResourceProperties(folder, requestContent))
			{
				return new Response(HttpUtil.HTTP_STATUS_CODE_UNSUPPORTEDMEDIATYPE);
			}
			else
			{
				WebDAVEngine.UpdateResource(folder);
				return new Response((int)ResponseType.Created);
			}
		}
	}
}

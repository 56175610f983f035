using System;
using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV.Commands
{
	internal class MkColCommand : Command
	{
        public override Response ExecuteCommand()
		{
			// not allowed to create new root folder
			if (ResourcePath.Length == 0) return new Response(403);

			if (ResourcePath.Length > 1)
			{
				string[] parentPath = ArrayUtil.GetSubArray(ResourcePath, 0, ResourcePath.Length - 1);
				Resource r = WebDAVEngine.GetResource(parentPath);
				// parent resource must exist
				if (r == null) return new Response(409);
			}
			// resource must not already exist
			Resource res = WebDAVEngine.GetResource(ResourcePath);
			if (res != null) return new Response(405);

			// create the resource
			FolderResource parentFld = new FolderResource(ResourcePath, DateTime.Now, DateTime.Now, null, null);
			if (IsLocked(parentFld)) return new Response(423);
			string requestContent = IOUtil.ReadStringFromStream(HttpRequest.InputStream);
			if (!StringUtil.IsNullOrEmpty(requestContent) && !SetResourceProperties(parentFld, requestContent))
			{
				return new Response(415);
			}
			else
			{
				WebDAVEngine.UpdateResource(parentFld);
				return new Response(201);
			}
		}
	}
}

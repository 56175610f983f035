using System;
using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV.Commands
{
	internal class PutCommand : Command
	{
        /// <summary>
        /// Creates a file (201) or replaces an existing file's content (204). A folder at the path
        /// gives 400.
        /// </summary>
        public override Response ExecuteCommand()
		{
			// resource path needs at least one element
			if (ResourcePath.Length == 0) return new Response((int)ResponseType.BadRequest);

			// parent resource must exist
			if (ResourcePath.Length > 1)
			{
				// the parent resource must exist
				string[] parentPath = ArrayUtil.GetSubArray(ResourcePath, 0, ResourcePath.Length - 1);
				Resource parent = WebDAVEngine.GetResource(parentPath);
				// resource needs parent folder
				if (parent == null) return new Response((int)ResponseType.Conflict);
			}

			// continue?
			if (ContinueRequired) return new Response(HttpUtil.HTTP_STATUS_CODE_CONTINUE);

			// resource can be directory
			FileResource res = null;
			// This lookup comes after the 100 Continue answer, so that answer depends only on the
			// parent existing.
			Resource orgRes = WebDAVEngine.GetResource(ResourcePath);

			// file resource exists, overwrite
			if (orgRes != null)
			{
				// will be file resource because resource is not folder
				res = orgRes as FileResource;
				// resource can not be folder resource
				if (res == null) return new Response((int)ResponseType.BadRequest);

				res.ContentType = ContentType;
				res.Modified = DateTime.Now;

				// check overwrite access
				if (!WebDAVEngine.HasResourceAccess(HttpContext, res, ResourceAccess.Update)) return new Response((int)ResponseType.Forbidden);
			}
			// file resource does not exist, create file
			else
			{
				res = new FileResource(ResourcePath, DateTime.Now, DateTime.Now, null, ContentType, null);

				// check create access
				if (!WebDAVEngine.HasResourceAccess(HttpContext, res, ResourceAccess.Create)) return new Response((int)ResponseType.Forbidden);
			}

			// resource MUST not be locked
			if (IsLocked(res)) return new Response((int)ResponseType.Locked);

			// update resource
			res.Content = IOUtil.ReadBytesFromStream(HttpRequest.InputStream);
			// The body is read only after the access and lock checks pass.
			WebDAVEngine.UpdateResource(res);
			return new Response(orgRes != null ? (int)ResponseType.NoContent : (int)ResponseType.Created);
		}
	}
}

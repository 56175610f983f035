/*
 * Applies property changes from the request body to an existing resource after access and lock
 * checks. It may answer 100 Continue first, and it saves only when the body parses.
 */
using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV.Commands
{
	internal class PropPatchCommand : Command
	{
		public override Response ExecuteCommand()
		{
			// resource must exist
			Resource res = this.Resource;
			if (res == null) return new Response((int)ResponseType.NotFound);

			// check update access
			if (!WebDAVEngine.HasResourceAccess(HttpContext, res, ResourceAccess.Update)) return new Response((int)ResponseType.Forbidden);

			// check lock
			if (IsLocked(this.Resource)) return new Response((int)ResponseType.Locked);

			// continue?
			if (ContinueRequired) return new Response(HttpUtil.HTTP_STATUS_CODE_CONTINUE);
			
			// set properties
			string requestContent = IOUtil.ReadStringFromStream(HttpRequest.InputStream);
			// An empty body or failed property parsing gives Bad Request, and the resource is not
			// saved.
			if (StringUtil.IsNullOrEmpty(requestContent) || !SetResourceProperties(res, requestContent)) return new Response((int)ResponseType.BadRequest);
			WebDAVEngine.UpdateResource(res);
			return new Response((int)ResponseType.OK);
		}
	}
}

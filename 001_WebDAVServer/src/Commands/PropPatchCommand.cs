using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV.Commands
{
	internal class PropPatchCommand : Command
	{
		public override Response ExecuteCommand()
		{
			// resource must exist
			Resource res = this.Resource;
			if (res == null) return new Response(404);

			// check update access
			if (!WebDAVEngine.HasResourceAccess(HttpContext, res, ResourceAccess.Update)) return new Response(403);

			// check lock
			if (IsLocked(this.Resource)) return new Response(423);

			// continue?
			if (ContinueRequired) return new Response(100);
			
			// set properties
			string requestContent = IOUtil.ReadStringFromStream(HttpRequest.InputStream);
			if (StringUtil.IsNullOrEmpty(requestContent) || !SetResourceProperties(res, requestContent)) return new Response(400);
			WebDAVEngine.UpdateResource(res);
			return new Response(200);
		}
	}
}

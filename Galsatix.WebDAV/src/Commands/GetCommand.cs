using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV.Commands
{
	/// <summary>
	/// Implements the WebDAV GET command.
	/// 
	/// http://www.ics.uci.edu/pub/ietf/webdav/protocol/rfc2518.txt
	/// </summary>
	internal class GetCommand : Command
	{
		#region public methods section

		public override Response ExecuteCommand()
		{
			if (Resource == null)
			{
				// resource doesn't exist
				return new Response((int)ResponseType.NotFound);
			}

			// A folder yields 400 rather than a listing, because only a FileResource has content.
			FileResource resource = Resource as FileResource;
			if (resource == null)
			{
				// resource is not a file
				return new Response((int)ResponseType.BadRequest);
			}

			HttpResponse.ContentType = resource.ContentType;
			// The whole content array is written in one call, so it is fully held in memory.
			IOUtil.WriteBytesToStream(HttpResponse.OutputStream, resource.Content);

			// 200 - OK
			return new Response((int)ResponseType.OK);
		}
		#endregion
	}
}

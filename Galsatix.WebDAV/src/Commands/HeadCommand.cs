using System;

using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV.Commands
{
	/// <summary>
	/// Implements the WebDAV HEAD command.
	/// 
	/// http://www.ics.uci.edu/pub/ietf/webdav/protocol/rfc2518.txt
	/// </summary>
	internal class HeadCommand : Command
	{
		#region public methods section

		public override Response ExecuteCommand()
		{
			if (Resource == null)
			{
				// resource doesn't exist
				return new Response((int)ResponseType.NotFound);
			}

			FileResource resource = Resource as FileResource;
			if (resource == null)
			{
				// resource is not a file
				return new Response((int)ResponseType.BadRequest);
			}

			HttpResponse.ContentType = resource.ContentType;
			// Content-Length is taken from the content GET would send, but no body is written.
			// Keep this in step with GetCommand.
			HttpResponse.AddHeader("Content-Length", Convert.ToString(resource.Content.Length));

			// 200 - OK
			return new Response((int)ResponseType.OK);
		}
		#endregion
	}
}

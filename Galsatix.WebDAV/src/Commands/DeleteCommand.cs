using System;
using System.Xml;

using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV.Commands
{
	/// <summary>
	/// Implements the WebDAV DELETE command.
	/// 
	/// http://www.ics.uci.edu/pub/ietf/webdav/protocol/rfc2518.txt
	/// </summary>
	internal class DeleteCommand : Command
	{
		#region public methods section

		public override Response ExecuteCommand()
		{			
			if (Resource == null)
			{
				// source doesn't exist, 404 - Resource Not Found
				return new Response((int)ResponseType.NotFound);
			}

			if (IsLocked(Resource))
			{
				// source is locked, 423 - Locked
				return new Response((int)ResponseType.Locked);
			}

			if (Resource is FolderResource)
			{
				// A folder is deleted only with Depth infinity. Any other depth gives 400 and
				// nothing is removed.
				if (!DEPTH_INFINITY.Equals(Depth))
				{
					return new Response((int)ResponseType.BadRequest);
				}
				// One locked member blocks the whole delete, so no part of the folder is removed.
				Resource[] members = GetLockedMembers((FolderResource)Resource);
				if (members.Length > 0)
				{
					// Respond with 207 and identify which members could not be deleted due to lock.
					System.IO.StringWriter xmlOut = new System.IO.StringWriter();
					XmlTextWriter xmlWriter = new XmlTextWriter(xmlOut);
					xmlWriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
					// The "d" prefix is bound to the DAV namespace here, and the child elements
					// written in that namespace share it.
					xmlWriter.WriteStartElement("d", "multistatus", XML_DAV_NS);
					foreach (Resource resource in members)
					{
						xmlWriter.WriteStartElement("response", XML_DAV_NS);
						xmlWriter.WriteStartElement("href", XML_DAV_NS);
						xmlWriter.WriteValue(HttpUtil.AppendPathToUrl(RepositoryUrl, resource.ResourcePath));
						xmlWriter.WriteEndElement(); // href

						xmlWriter.WriteStartElement("status", XML_DAV_NS);
						xmlWriter.WriteValue(HttpUtil.GetHttpStatusMessage((int)ResponseType.Locked));
						xmlWriter.WriteEndElement(); // status
						xmlWriter.WriteEndElement(); // response
					}
					xmlWriter.WriteEndElement(); // multistatus

					// The multistatus body is written to the output stream before the 207 status
					// is returned.
					HttpResponse.ContentType = "text/xml; charset=\"utf-8\"";
					IOUtil.WriteStringToStream(HttpResponse.OutputStream, xmlOut.ToString());

					return new Response((int)ResponseType.MultiStatus);
				}
				
			}
			// Remove source resource.
			DeleteResource(Resource);

			// 204 - No Content, or 207 - Multistatus (if something didn't delete properly - not implemented)
			return new Response((int)ResponseType.NoContent);
		}
		#endregion
	}
}

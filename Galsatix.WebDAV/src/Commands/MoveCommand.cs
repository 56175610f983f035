using System.IO;
using System.Xml;
using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV.Commands
{
	internal class MoveCommand : Command
	{
        /// <summary>
        /// Checks run in this order: missing source 404, no Destination 400, same path 403, root
        /// target 400, target inside source 403 (e.g. {"a"} to {"a","b"}), then locks and
        /// Overwrite. A replaced destination answers 204, a new one 201.
        /// </summary>
        public override Response ExecuteCommand()
        {
			// resource must exist
			if (this.Resource == null) return new Response((int)ResponseType.NotFound);

			// destination must be set
			if (DestinationPath == null) return new Response((int)ResponseType.BadRequest);

			// destination must not be equal to resource
			if (ArrayUtil.IsEqual(ResourcePath, DestinationPath)) return new Response((int)ResponseType.Forbidden);

			// destination can't be root
			if (DestinationPath.Length == 0) return new Response((int)ResponseType.BadRequest);

			// destination must not be inside resource
			if (DestinationPath.Length > ResourcePath.Length && ArrayUtil.IsEqual(ResourcePath, ArrayUtil.GetSubArray(DestinationPath, 0, ResourcePath.Length))) return new Response((int)ResponseType.Forbidden);

			// resource must NOT be locked
			if (IsLocked(this.Resource)) return new Response((int)ResponseType.Locked);

			// The root target was rejected above, so DestinationPath has at least one element and
			// the parent path is valid; for a top-level target it is empty.
			Resource destRes = WebDAVEngine.GetResource(DestinationPath);
			Resource destParentRes = WebDAVEngine.GetResource(ArrayUtil.GetSubArray(DestinationPath, 0, DestinationPath.Length - 1));

			// destination resource must NOT be locked
			if (destRes != null && IsLocked(destRes)) return new Response((int)ResponseType.Locked);
			// overwrite is not allowed, destination resource exists
			if (destRes != null && !Overwrite) return new Response((int)ResponseType.PreconditionFailed);
			// destination resource needs parent folder
			if (destParentRes == null) return new Response((int)ResponseType.Conflict);
			// can't move to destination parent folder resource, must NOT be locked
			if (destRes == null && IsLocked(destParentRes)) return new Response((int)ResponseType.Locked);

			// Members are checked before anything is deleted, so a single locked member leaves
			// source and destination untouched. The client gets a 207 with one response per locked
			// member.
			Resource[] lockedMembers = this.Resource is FolderResource ? GetLockedMembers((FolderResource)this.Resource) : new Resource[0];
			// at least one member of resource is locked, cancel operation
			if (lockedMembers.Length > 0)
			{
				// write response
				StringWriter writer = new StringWriter();
				XmlTextWriter xw = new XmlTextWriter(writer);
				xw.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
				xw.WriteStartElement("d", "multistatus", XML_DAV_NS);
				for (int i = 0; i < lockedMembers.Length; i++)
				{
					xw.WriteStartElement("response", XML_DAV_NS);
					xw.WriteStartElement("href", XML_DAV_NS);
					// Each href names the locked member itself, not the moved resource.
					xw.WriteValue(HttpUtil.AppendPathToUrl(RepositoryUrl, lockedMembers[i].ResourcePath));
					xw.WriteEndElement();
					
					xw.WriteStartElement("status", XML_DAV_NS);
					xw.WriteValue(HttpUtil.GetHttpStatusMessage((int)ResponseType.Locked));
					xw.WriteEndElement();
					xw.WriteEndElement();
				}
				xw.WriteEndElement();
				HttpResponse.ContentType = "text/xml; charset=\"utf-8\"";
				IOUtil.WriteStringToStream(HttpResponse.OutputStream, writer.ToString());
				return new Response((int)ResponseType.MultiStatus);
			}

			// delete destination
			if (destRes != null) DeleteResource(destRes);

			// copy res to destination
			CopyResource(ResourcePath, DestinationPath);

			// delete res
			DeleteResource(this.Resource);

			// move res to destination
			if (destRes != null) return new Response((int)ResponseType.NoContent);
			else return new Response((int)ResponseType.Created);
        }
	}
}

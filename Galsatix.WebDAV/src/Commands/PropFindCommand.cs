/*
 * Answers a property-find request with a 207 multistatus XML document that has one response
 * element for each entry in Resources. An optional XML body picks the mode: names only, a filtered
 * set, or every property. For each resource it builds the standard DAV properties and fills live
 * values from the resource, its locks and its type. It then appends the resource's own properties
 * and writes them through the recursive WritePropertyXml. The XML is buffered in a StringWriter
 * and only sent as UTF-8 bytes at the end.
 */
using System;
using System.IO;
using System.Xml;
using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV.Commands
{
	internal class PropFindCommand : Command
	{
		public override Response ExecuteCommand()
		{
			// resource must exist
            if (this.Resource == null) return new Response((int)ResponseType.NotFound);

			XmlElement propfind = null;
			string requestContent = IOUtil.ReadStringFromStream(HttpRequest.InputStream);
			if (!StringUtil.IsNullOrEmpty(requestContent))
			{
				propfind = XmlUtil.ParseXml(requestContent);
				// A body that ParseXml cannot turn into an element gives Bad Request. An empty
				// body leaves propfind null, so every property is written.
				if (propfind == null) return new Response((int)ResponseType.BadRequest);
			}
			// If a propname child is present, only empty name elements are written and values are
			// ignored.
			XmlElement propname = propfind != null ? XmlUtil.GetChildElement(propfind, "propname") : null;
			XmlElement prop = propfind != null ? XmlUtil.GetChildElement(propfind, "prop") : null;
			// When properties stays null there is no filter; otherwise only the listed child
			// elements are written.
			XmlElement[] properties = prop != null ? XmlUtil.GetChildElements(prop) : null;

			// write response
			StringWriter writer = new StringWriter();
			XmlTextWriter xw = new XmlTextWriter(writer);
			xw.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
			xw.WriteStartElement("d", "multistatus", XML_DAV_NS);
			foreach (Resource res in this.Resources)
			{
				xw.WriteStartElement("response", XML_DAV_NS);
				xw.WriteStartElement("href", XML_DAV_NS);
				xw.WriteValue(HttpUtil.AppendPathToUrl(RepositoryUrl, res.ResourcePath));
				xw.WriteEndElement();
				
				xw.WriteStartElement("propstat", XML_DAV_NS);
				xw.WriteStartElement("prop", XML_DAV_NS);

				// create all dav properties and handle live properties
				ResourceProperty[] props = new ResourceProperty[ALL_DAV_PROPERTIES.Length + res.ResourceProperties.Length];
				// The first ALL_DAV_PROPERTIES.Length slots hold the DAV properties in fixed
				// order, and the resource's own properties fill the rest. With 10 DAV names and 2
				// custom properties, the array has 12 slots and the custom ones sit at indexes 10
				// and 11.
				for (int i = 0; i < ALL_DAV_PROPERTIES.Length; i++)
				{
					ResourceProperty property = new ResourceProperty(ALL_DAV_PROPERTIES[i], XML_DAV_NS);
					props[i] = property;
					// Creation date uses the sortable "s" format in UTC, while last-modified uses
					// the RFC 1123 "r" format.
					if (LIVE_PROPERTY_CREATION_DATE.Equals(property.Name)) property.Value = DateUtil.GetISODate(res.Created);
					else if (LIVE_PROPERTY_GETLASTMODIFIED.Equals(property.Name)) property.Value = DateUtil.GetHttpDate(res.Modified);
					else if (LIVE_PROPERTY_DISPLAYNAME.Equals(property.Name)) property.Value = res.Name;
					else if (LIVE_PROPERTY_SUPPORTEDLOCK.Equals(property.Name))
					{
						// Advertises both an exclusive and a shared write lock entry.
						ResourceProperty lockEntryExclusive = new ResourceProperty("lockentry", XML_DAV_NS);
						lockEntryExclusive.Properties = new ResourceProperty[] {new ResourceProperty("lockscope", XML_DAV_NS, null, new ResourceProperty("exclusive", XML_DAV_NS)), new ResourceProperty("locktype", XML_DAV_NS, null, new ResourceProperty("write", XML_DAV_NS))};
						ResourceProperty lockEntryShared = new ResourceProperty("lockentry", XML_DAV_NS);
						lockEntryShared.Properties = new ResourceProperty[] {new ResourceProperty("lockscope", XML_DAV_NS, null, new ResourceProperty("shared", XML_DAV_NS)), new ResourceProperty("locktype", XML_DAV_NS, null, new ResourceProperty("write", XML_DAV_NS))};
						property.Properties = new ResourceProperty[] {lockEntryExclusive, lockEntryShared};
					}
					else if (LIVE_PROPERTY_LOCKDISCOVERY.Equals(property.Name))
					{
						ResourceLock[] resLocks = GetLocks(res, true);
						foreach (ResourceLock resLock in resLocks)
						{
							ResourceProperty activelock = new ResourceProperty("activelock", XML_DAV_NS);
							// The token is written with the "opaquelocktoken:" prefix that
							// UnlockCommand's regex strips again. Timeout is written as "Second-"
							// followed by the stored value.
							activelock.Properties = new ResourceProperty[] {new ResourceProperty("locktype", XML_DAV_NS, null, new ResourceProperty("write", XML_DAV_NS)), new ResourceProperty("lockscope", XML_DAV_NS, null, new ResourceProperty(resLock.Exclusive ? "exclusive" : "shared", XML_DAV_NS)), new ResourceProperty("depth", XML_DAV_NS, resLock.Deep ? DEPTH_INFINITY : "0"), new ResourceProperty("owner", XML_DAV_NS, resLock.Owner), new ResourceProperty("timeout", XML_DAV_NS, "Second-" + resLock.Timeout), new ResourceProperty("locktoken", XML_DAV_NS, null, new ResourceProperty("href", XML_DAV_NS, "opaquelocktoken:" + resLock.Token)), new ResourceProperty("lockroot", XML_DAV_NS, null, new ResourceProperty("href", XML_DAV_NS, HttpUtil.AppendPathToUrl(RepositoryUrl, resLock.ResourcePath)))};
							// Grows the array by one for each lock. This relies on Properties
							// being non-null from the start, as WritePropertyXml also does.
							ResourceProperty[] activelocks = new ResourceProperty[property.Properties.Length + 1];
							property.Properties.CopyTo(activelocks, 0);
							activelocks[property.Properties.Length] = activelock;
							property.Properties = activelocks;
						}
					}
					else if (res is FolderResource)
					{
						// The else-if chain reaches this branch only for names not handled above.
						// Only folders get a collection child in resourcetype; for files that
						// property stays empty.
						if (LIVE_PROPERTY_RESOURCETYPE.Equals(property.Name)) property.Properties = new ResourceProperty[] {new ResourceProperty("collection", XML_DAV_NS)};
					}
					else if (res is FileResource)
					{
						FileResource fres = (FileResource)res;
						if (LIVE_PROPERTY_GETCONTENTTYPE.Equals(property.Name)) property.Value = fres.ContentType;
						else if (LIVE_PROPERTY_GETCONTENTLENGTH.Equals(property.Name)) property.Value = Convert.ToString(fres.ContentLength);
					}
				}
				// append non-dav properties
				for (int i = 0; i < res.ResourceProperties.Length; i++) props[ALL_DAV_PROPERTIES.Length + i] = res.ResourceProperties[i];

				// write properties to response
				foreach (ResourceProperty property in props)
				{
					// In propname mode every property, custom ones included, is written as an
					// empty element.
					if (propname != null) xw.WriteElementString(property.Name, property.Namespace, null);
					else
					{
						// name not asked for, skip it
						if (properties != null)
						{
							bool requested = false;
							foreach (XmlElement element in properties)
							{
								// A property is requested only when both its local name and its
								// namespace match an element in the request.
								if (StringUtil.IsEqual(property.Name, element.LocalName) && StringUtil.IsEqual(property.Namespace, element.NamespaceURI))
								{
									requested = true;
									break;
								}
							}
							// Requested names the resource lacks produce no entry. Everything
							// written shares one propstat with a 200 status.
							if (!requested) continue;
						}
												
						WritePropertyXml(xw, property);
					}
				}
				xw.WriteEndElement();
				// Produces "HTTP/1.1 200 OK".
				xw.WriteElementString("status", XML_DAV_NS, "HTTP/1.1 " + HttpUtil.GetHttpStatusMessage((int)ResponseType.OK));
				xw.WriteEndElement();
				xw.WriteEndElement();
			}

			xw.WriteEndElement();

			HttpResponse.ContentType = "text/xml; charset=\"utf-8\"";
			IOUtil.WriteStringToStream(HttpResponse.OutputStream, writer.ToString());
			
			return new Response((int)ResponseType.MultiStatus);
		}
		
		/// <summary>
		/// A property with no children is written as one element with its value. Otherwise the
		/// element gets its value, if any, followed by each child written recursively.
		/// </summary>
		private void WritePropertyXml(XmlTextWriter xw, ResourceProperty property)
		{
			AssertionUtil.AssertNotNull(xw, "An xw is required.");
			AssertionUtil.AssertNotNull(property, "A property is required.");
			if (property.Properties.Length == 0)
			{
				xw.WriteElementString(property.Name, property.Namespace, property.Value);
			}
			else
			{
				xw.WriteStartElement(property.Name, property.Namespace);
				if (property.Value != null) xw.WriteValue(property.Value);
				foreach (ResourceProperty childProperty in property.Properties) WritePropertyXml(xw, childProperty);
				xw.WriteEndElement();
			}
		}
	}
}

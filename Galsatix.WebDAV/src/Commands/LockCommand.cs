/*
 * Handles a LOCK request in one of two ways. A body that yields no XML element refreshes an
 * existing lock named in the If header; a lockinfo body creates a new shared or exclusive write
 * lock. Both paths save the lock with UpdateLock and reply with the same lockdiscovery XML and a
 * Lock-Token header. A deep lock on a folder is refused with a 207 multistatus when any descendant
 * holds a lock whose token the client did not send.
 */
using System;
using System.Xml;
using System.Text.RegularExpressions;
using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV.Commands
{
	/// <summary>
	/// Implements the WebDAV LOCK command.
	/// 
	/// http://www.ics.uci.edu/pub/ietf/webdav/protocol/rfc2518.txt
	/// </summary>
	internal class LockCommand : Command
	{
		#region public methods section
		public override Response ExecuteCommand()
		{
			// Try getting the timeout of the lock.
			long timeout = MAX_EXPIRY_SECONDS;
			// Examples: "Second-3600" gives 3600. "Infinite", an unrecognised value or a number
			// too big for a long keeps the 432000 default, and "Second-900000" is capped to
			// 432000.
			string timeoutRequest = HttpRequest.Headers["timeout"];
			if (!StringUtil.IsNullOrEmpty(timeoutRequest))
			{
				// The header has been specified, read it and set lock timeout.
				Match timeoutMatch = Regex.Match(timeoutRequest, "(?<value>(Infinite)|(Second-(?<seconds>\\d+)))", RegexOptions.Multiline);
				if (timeoutMatch != null)
				{
					Group secondsGroup = timeoutMatch.Groups["seconds"];
					long seconds;
					if (secondsGroup != null && Int64.TryParse(secondsGroup.Value, out seconds))
					{
						timeout = Math.Min(seconds, MAX_EXPIRY_SECONDS);
					}
				}
			}

			ResourceLock resourceLock = null;
			// When the body does not parse to an element, the request is treated as a refresh of
			// an existing lock.
			XmlElement lockInfo = XmlUtil.ParseXml(IOUtil.ReadStringFromStream(HttpRequest.InputStream));
			if (lockInfo == null)
			{
				// If post parameters doesn't exist we are trying to extend an old lock.		
				if (LockTokens.Length <= 0)
				{
					return new Response((int)ResponseType.BadRequest);
				}
				
				// Candidates include the resource's own locks and deep locks on its ancestors,
				// with expired ones deleted by GetLocks. A refresh can therefore extend a lock
				// taken on a parent folder; the first lock whose token is in the If header wins.
				ResourceLock[] locks = GetLocks(Resource, true);
				for (int i = 0; i < locks.Length; i++)
				{
					if (ArrayUtil.ArrayContainsValue(LockTokens, locks[i].Token))
					{
						resourceLock = locks[i];
						break;
					}
				}
				if (resourceLock == null)
				{
					// No lock has token specified which means you are trying to lock a resource with a lock token of another resource
					return new Response((int)ResponseType.PreconditionFailed);
				}
				if (!ArrayUtil.ArrayContainsValue(LockTokens,resourceLock.Token))
				{
					return new Response((int)ResponseType.Locked);
				}
				// The new expiry comes from the lock's stored timeout, not this request's Timeout
				// header.
				resourceLock.Expires = DateTime.Now.AddSeconds(resourceLock.Timeout);
			}
			else
			{
				XmlElement lockTypeElement =
					XmlUtil.GetChildElement(lockInfo, "locktype");
				XmlElement lockType = lockTypeElement != null
				                      	? XmlUtil.GetChildElement(lockTypeElement, "write")
				                      	: null;
				XmlElement lockScopeElement =
					XmlUtil.GetChildElement(lockInfo, "lockscope");
				XmlElement lockScope = lockScopeElement != null
				                       	? XmlUtil.GetChildElement(lockScopeElement, "exclusive")
				                       	: null;
				XmlElement ownerElement =
					XmlUtil.GetChildElement(lockInfo, "owner");
				string owner = ownerElement != null
				               	? ownerElement.InnerXml
				               	: null;

				// Both a write locktype and a non-empty owner are required. If the exclusive
				// element under lockscope is missing, a shared lock is requested.
				if (lockType == null || StringUtil.IsNullOrEmpty(owner))
				{
					return new Response((int)ResponseType.BadRequest);
				}

				if (Resource != null)
				{
					// These locks are not filtered by the client's tokens. An exclusive request
					// fails on any live lock, own or inherited, and a shared request fails only if
					// one of them is exclusive.
					ResourceLock[] locks = GetLocks(Resource, true);
					if (locks.Length > 0)
					{
						if (lockScope != null)
						{
							// Exclusive lock cannot be created on locked resource.
							return new Response((int)ResponseType.Locked);
						}
						else
						{
							foreach (ResourceLock existingLock in locks)
							{
								if (existingLock.Exclusive)
								{
									return new Response((int)ResponseType.Locked);
								}
							}
						}
					}
					
					// Only lock depth infinity allowed
					if (Depth.Equals(DEPTH_INFINITY))
					{

						// Only folders are scanned. GetLockedMembers returns descendants at any
						// depth that are locked by tokens the client did not submit.
						Resource[] resources = Resource is FolderResource
						                       	? GetLockedMembers((FolderResource)this.Resource)
						                       	: new Resource[0];

						if (resources.Length > 0)
						{
							// if locking of 1 or more descendents failed respond with 207
							System.IO.StringWriter xmlOut = new System.IO.StringWriter();
							XmlTextWriter xmlWriter = new XmlTextWriter(xmlOut);
							xmlWriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
							xmlWriter.WriteStartElement("d", "multistatus", XML_DAV_NS);
							foreach (Resource resource in resources)
							{
								xmlWriter.WriteStartElement("response", XML_DAV_NS);
								xmlWriter.WriteStartElement("href", XML_DAV_NS);
								xmlWriter.WriteValue(HttpUtil.AppendPathToUrl(RepositoryUrl, resource.ResourcePath));
								xmlWriter.WriteEndElement(); // href

								xmlWriter.WriteStartElement("status", XML_DAV_NS);
								xmlWriter.WriteValue(HttpUtil.GetHttpStatusMessage((int)ResponseType.Forbidden));
								xmlWriter.WriteEndElement(); // status
								xmlWriter.WriteEndElement(); // response
							}

							// After one 403 entry per blocking descendant, the requested resource
							// itself is reported with an empty lockdiscovery and 424. No lock is
							// stored in this case.
							xmlWriter.WriteStartElement("response", XML_DAV_NS);
							xmlWriter.WriteStartElement("href", XML_DAV_NS);
							xmlWriter.WriteValue(HttpUtil.AppendPathToUrl(RepositoryUrl, ResourcePath));
							xmlWriter.WriteEndElement(); // href
							xmlWriter.WriteStartElement("propstat", XML_DAV_NS);
							xmlWriter.WriteStartElement("prop", XML_DAV_NS);
							xmlWriter.WriteElementString(LIVE_PROPERTY_LOCKDISCOVERY, XML_DAV_NS, null);
							xmlWriter.WriteEndElement(); // prop
							xmlWriter.WriteStartElement("status", XML_DAV_NS);
							xmlWriter.WriteValue(HttpUtil.GetHttpStatusMessage((int)ResponseType.FailedDependency));
							xmlWriter.WriteEndElement(); // status
							xmlWriter.WriteEndElement(); // propstat
							xmlWriter.WriteEndElement(); // response
							xmlWriter.WriteEndElement(); // multistatus

							HttpResponse.ContentType = "text/xml; charset=\"utf-8\"";
							IOUtil.WriteStringToStream(HttpResponse.OutputStream, xmlOut.ToString());

							return new Response((int)ResponseType.MultiStatus);
						}
					}
				}

				// Reached for an existing resource that passed the checks, or for a path with no
				// resource at all. The token is a fresh GUID. The lock is deep when Depth is
				// infinity, which is also the default without a Depth header.
				resourceLock = new ResourceLock(ResourcePath,
				                                       Guid.NewGuid().ToString(),
				                                       owner,
				                                       DEPTH_INFINITY.Equals(Depth),
				                                       lockScope != null,
				                                       timeout,
				                                       DateTime.Now.AddSeconds(timeout));
			}
			
			// Persists either the refreshed lock with its new expiry or the newly created lock.
			WebDAVEngine.UpdateLock(resourceLock);

			System.IO.StringWriter xmlOutputWriter = new System.IO.StringWriter();
			XmlTextWriter responseXml = new XmlTextWriter(xmlOutputWriter);
			responseXml.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
			responseXml.WriteStartElement("d", "prop", XML_DAV_NS);
			responseXml.WriteStartElement(LIVE_PROPERTY_LOCKDISCOVERY, XML_DAV_NS);
			responseXml.WriteStartElement("activelock", XML_DAV_NS);
			responseXml.WriteStartElement("locktype", XML_DAV_NS);
			responseXml.WriteElementString("write", XML_DAV_NS, null);
			responseXml.WriteEndElement(); // locktype
			responseXml.WriteStartElement("lockscope", XML_DAV_NS);
			responseXml.WriteElementString(resourceLock.Exclusive ? "exclusive" : "shared", XML_DAV_NS, null);
			responseXml.WriteEndElement(); // lockscope
			responseXml.WriteStartElement("depth", XML_DAV_NS);
			responseXml.WriteValue(resourceLock.Deep ? "Infinity" : "0");
			responseXml.WriteEndElement(); // depth
			responseXml.WriteStartElement("owner", XML_DAV_NS);
			// Written raw because it holds the inner XML of the request's owner element, so the
			// client's markup is echoed back unchanged.
			responseXml.WriteRaw(resourceLock.Owner);
			responseXml.WriteEndElement(); // owner
			responseXml.WriteStartElement("timeout", XML_DAV_NS);
			responseXml.WriteValue("Second-" + resourceLock.Timeout);
			responseXml.WriteEndElement(); // timeout
			responseXml.WriteStartElement("locktoken", XML_DAV_NS);
			responseXml.WriteStartElement("href", XML_DAV_NS);
			responseXml.WriteValue("opaquelocktoken:" + resourceLock.Token);
			responseXml.WriteEndElement(); // href
			responseXml.WriteEndElement(); // locktoken
			responseXml.WriteEndElement(); // activelock
			responseXml.WriteEndElement(); // lockdiscovery
			responseXml.WriteEndElement(); // prop

			// This bracketed opaquelocktoken form matches the pattern LockTokens extracts from the
			// If header, so the client can send it back to refresh the lock.
			HttpResponse.AddHeader("Lock-Token", "<opaquelocktoken:" + resourceLock.Token + ">");
			HttpResponse.ContentType = "text/xml; charset=\"utf-8\"";
			IOUtil.WriteStringToStream(HttpResponse.OutputStream, xmlOutputWriter.ToString());

			// 200 - Success
			return new Response((int)ResponseType.OK);
		}
		#endregion

		#region private member section
		/// <summary>
		/// Default and upper bound for a lock's lifetime: 5 × 24 × 60 × 60 = 432000 seconds.
		/// </summary>
		private const Int64 MAX_EXPIRY_SECONDS = 5 * 24 * 60 * 60; // seconds in 5 days - Class 2 of WebDAV spec supports an infinite value			
		#endregion

	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;
using System.Diagnostics;

using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV.Commands
{
	/// <summary>
	/// This class defines what all WebDAV commands must implement. It can be thought
	/// of as an abstract class.
	/// </summary>
	internal abstract class Command
	{
		#region private members section

		/// <summary>
		/// The Http Context.
		/// </summary>
		private HttpContext httpContext;

		/// <summary>
		/// The webDav engine.
		/// </summary>
		private WebDAVEngine webDavEngine;

		/// <summary>
		/// List of resources.
		/// </summary>
		private Resource[] resources;
		#endregion


		#region public methods section

		public abstract Response ExecuteCommand();

		/// <summary>
		/// Stores the context and engine before anything else, because ResourcePath,
		/// DestinationPath and the other request properties read httpContext. It then loads the
		/// target and, for folders, its members according to Depth, so Resources is ready before
		/// the subclass runs.
		/// </summary>
		public Response Execute(HttpContext httpContext, WebDAVEngine davEngine)
		{
			// Sanity check.
			AssertionUtil.AssertNotNull(httpContext, "An httpContext is required.");
			AssertionUtil.AssertNotNull(davEngine, "A davEngine is required.");

			this.httpContext = httpContext;
			webDavEngine = davEngine;

			// Both path properties are evaluated here only for tracing, and this needs httpContext
			// to be set first.
			webDavEngine.Trace(TraceLevel.Verbose,
			                   String.Format(
			                                 "Request paths : " +
			                                 "resourcepath=[{0}] " +
			                                 "destinationpath=[{1}] " +
			                                 "applicationpath=[{2}] " +
			                                 "repositoryurl=[{3}].",
			                                 String.Join("/", ResourcePath),
			                                 DestinationPath != null
			                                 	? String.Join("/", DestinationPath)
			                                 	: "null",
			                                 ApplicationPath,
			                                 RepositoryUrl));
			// Get root resource and it's members.
			Resource resource = davEngine.GetResource(ResourcePath);
			// Only the root is created on demand. Any other missing path leaves resources null, so
			// Resource returns null and the subclass answers it, for example with 404.
			if (resource == null && ResourcePath.Length == 0)
			{
				// Creating root folder if it's not present in the store.
				FolderResource rootFolder = new FolderResource(ResourcePath,
				                                               DateTime.Now,
				                                               DateTime.Now,
				                                               null,
				                                               null);
				davEngine.UpdateResource(rootFolder);
				// Read back through the engine so the subclass sees the stored form of the root
				// rather than the object built above.
				resource = davEngine.GetResource(ResourcePath);
			}
			if (resource != null)
			{
				ArrayList resourceList = new ArrayList();
				resourceList.Add(resource);
				// The requested resource is always added first, which is what lets Resource return
				// element 0.
				if (resource is FolderResource)
				{
					GetFolderMembers((FolderResource)resource, ref resourceList);
				}
				resources = new Resource[resourceList.Count];
				resourceList.CopyTo(resources);
			}

			return ExecuteCommand();
		}
		#endregion


		#region public properties section

		protected WebDAVEngine WebDAVEngine
		{
			get { return webDavEngine; }
			set { webDavEngine = value; }
		}

		protected HttpContext HttpContext
		{
			get { return httpContext; }
		}

		protected HttpRequest HttpRequest
		{
			get { return httpContext.Request; }
		}

		protected HttpResponse HttpResponse
		{
			get { return httpContext.Response; }
		}

		public string ApplicationPath
		{
			get
			{
				string applicationPath = httpContext.Request.ApplicationPath;
				// Guarantees a leading slash, e.g. "app" becomes "/app", while "/" and "/app" are
				// left as they are.
				applicationPath = (applicationPath.StartsWith("/") ? "" : "/") + applicationPath;
				return applicationPath;
			}
		}

		/// <summary>
		/// The resource path for the request.
		/// </summary>
		protected string[] ResourcePath
		{
			// Example: Path "/app/docs/a.txt/" with ApplicationPath "/app" gives ["docs",
			// "a.txt"]. The root yields an empty array, never null, and segments are not
			// URL-decoded here.
			get
			{
				// remove the application url path from the beginning of the resource path
				string path = StringUtil.StripFromStart(HttpRequest.Path, ApplicationPath);

				// trim whitespace off of result
				path = path.Trim();

				// trim / off the start and end of the string
				path = StringUtil.StripFromEnd(path, "/");
				path = StringUtil.StripFromStart(path, "/");

				return (String.IsNullOrEmpty(path))
				       	? new string[]{}
				       	: path.Split('/');
			}
		}

		/// <summary>
		/// The destination path for the request as specified by the "Destination" header.
		/// </summary>
		protected string[] DestinationPath
		{
			get
			{
				if (HttpRequest.Headers["destination"] != null)
				{
					try
					{
						Uri destinationUri = new Uri(HttpRequest.Headers["destination"]);

						// remove the application url path from the beginning of the resource path
						string path = StringUtil
							.StripFromStart(destinationUri.PathAndQuery, ApplicationPath);

						// trim whitespace off of result
						path = path.Trim();

						// trim / off the start and end of the string
						path = StringUtil.StripFromEnd(path, "/");
						path = StringUtil.StripFromStart(path, "/");

						// Url decode
						path = Uri.UnescapeDataString(path);

						return (String.IsNullOrEmpty(path))
						       	? new string[]{}
						       	: path.Split('/');
					}
					catch (UriFormatException) { }
				}

				return null;
			}
		}

		/// <summary>
		/// Returns the Url for the WebDAV Repository based on the Request.
		/// </summary>		
		protected string RepositoryUrl
		{
			get
			{
				return
					HttpRequest.Url.Scheme + "://" +
					HttpRequest.Url.Host + ":" + HttpRequest.Url.Port +
					ApplicationPath;
			}
		}

		/// <summary>
		/// Returns an array with the resource requested and all members all members for a given resource.
		/// Only use for DELETE command when Depth = infinity.
		/// </summary>
		protected Resource[] Resources
		{
			get { return resources; }
		}

		/// <summary>
		/// Returns the resource requested. 
		/// </summary>
		protected Resource Resource
		{
			get { return (Resources == null) ? null : Resources[0]; }
		}

		/// <summary>
		/// The depth as specified by the "Depth" header.
		/// 
		/// Values: 0 | infinity
		/// </summary>
		protected string Depth
		{
			get
			{
				// A missing header means "infinity", and lowercasing lets "Infinity" match
				// DEPTH_INFINITY. Other values pass through unchanged.
				string depth = HttpRequest.Headers["depth"];

				// default to DEPTH_INFINITY if no Depth header is specified
				return StringUtil.IsNullOrEmpty(depth) ? DEPTH_INFINITY : depth.ToLower();
			}
		}

		/// <summary>
		/// The mime type of the file resource as specified by the "Content-Type" header.
		/// </summary>
		protected string ContentType
		{
			get
			{
				// check Content-Type header
				string contentType = HttpRequest.Headers["content-type"];
				if (contentType != null && contentType.Trim().Length > 0)
				{
					contentType = contentType.Trim();
					// Parameters are dropped, e.g. "text/plain; charset=utf-8" gives "text/plain".
					// A value that starts with ";" is kept whole.
					contentType = (contentType.IndexOf(";") > 0)
					              	? contentType.Substring(0, contentType.IndexOf(";"))
					              	: contentType;
					if (contentType.Length > 0)
						return contentType;
				}

				// if no Content-Type header was specified, fall back to the mime type defined in web.config
				return HttpUtil.GetMimeType(HttpRequest.Path);
			}
		}

		/// <summary>
		/// The lock tokens the client has submitted as specified by the "If" header.
		/// </summary>
		protected string[] LockTokens
		{
			get
			{
				ArrayList tokens = new ArrayList();

				string ifHeader = HttpRequest.Headers["if"];
				if (!StringUtil.IsNullOrEmpty(ifHeader))
				{
					// Takes every <opaquelocktoken:...> in the If header, whatever list or
					// resource tags surround it, e.g. "(<opaquelocktoken:abc>)" yields "abc". The
					// header is re-parsed on every read, and an absent header yields an empty
					// array.
					MatchCollection matches = Regex.Matches(ifHeader,
					                                        "<opaquelocktoken:(?<token>[^>]+)>",
					                                        RegexOptions.Multiline);

					foreach (Match match in matches)
						tokens.Add(match.Groups["token"].Value);
				}

				return ArrayUtil.GetArray(tokens);
			}
		}

		/// <summary>
		/// The overwrite value as specified by the "Overwrite" header.
		/// </summary>
		protected bool Overwrite
		{
			get
			{
				string overwrite = HttpRequest.Headers["overwrite"];
				// A missing Overwrite header counts as true; otherwise only "T" does.
				return StringUtil.IsNullOrEmpty(overwrite) || StringUtil.IsEqual("T", overwrite);
			}
		}

		/// <summary>
		/// Returns true if the 100-Continue response header is required for this POST/PUT request.
		/// </summary>
		protected bool ContinueRequired
		{
			get
			{
				string expect = HttpRequest.Headers["expect"];
				return StringUtil.IsEqual("100-continue", expect);
			}
		}
		#endregion


		#region protected methods section

		/// <summary>
		/// Will delete the given resource. If its a folder all members will be deleted too.
		/// Deletes any resource lock for the given resource at the same time.
		/// </summary>
		/// <param name="resource"> Resource to be deleted.</param>
		protected void DeleteResource(Resource resource)
		{
			// Members are deleted depth-first before the folder itself, and each resource's own
			// locks go before the resource. A member name with no stored resource fails the
			// assertion in the recursive call.
			AssertionUtil.AssertNotNull(resource, "A resource is required.");
			if (resource is FolderResource)
			{
				foreach (string member in ((FolderResource)resource).Members)
				{
					Resource childResource = webDavEngine.GetResource(ArrayUtil.AddToArray(resource.ResourcePath, member));
					DeleteResource(childResource);
				}
			}

			ResourceLock[] locks = webDavEngine.GetLocks(resource.ResourcePath);
			for (int i = 0; locks != null && i < locks.Length; i++)
			{
				webDavEngine.DeleteLock(locks[i]);
			}

			webDavEngine.DeleteResource(resource);
		}

		/// <summary>
		/// Will copy the given resource. If its a folder all members will be copied too.
		/// </summary>
		/// <param name="sourcePath">From path to copy.</param>
		/// <param name="destinationPath">Destination to copy resource to.</param>
		protected void CopyResource(string[] sourcePath, string[] destinationPath)
		{
			AssertionUtil.AssertNotNull(sourcePath, "A sourcePath is required.");
			AssertionUtil.AssertNotNull(destinationPath, "A destination path is required.");
			// An empty destination would be the root, which must never be replaced. The source is
			// expected to exist, and anything that is not a folder is treated as a FileResource.
			AssertionUtil.Assert(destinationPath.Length > 0, "Cannot replace the root folder when copying resources.");

			Resource copyResource = null;

			// Copy source resource
			Resource sourceResource = webDavEngine.GetResource(sourcePath);
			if (sourceResource is FolderResource)
			{
				// The copy gets fresh timestamps; its properties and member names are taken from
				// the source.
				copyResource = new FolderResource(destinationPath,
				                                  DateTime.Now,
				                                  DateTime.Now,
				                                  sourceResource.ResourceProperties,
				                                  ((FolderResource)sourceResource).Members);
			}
			else
			{
				copyResource = new FileResource(destinationPath,
				                                DateTime.Now,
				                                DateTime.Now,
				                                sourceResource.ResourceProperties,
				                                ((FileResource)sourceResource).ContentType,
				                                ((FileResource)sourceResource).Content);
			}
			webDavEngine.UpdateResource(copyResource);

			// Copy children too
			if (sourceResource is FolderResource)
			{
				// Children are written after their parent folder, so every stored folder exists
				// before its members.
				foreach (string member in ((FolderResource)sourceResource).Members)
				{
					string[] source = ArrayUtil.AddToArray(sourceResource.ResourcePath, member);
					string[] destination = ArrayUtil.AddToArray(destinationPath, member);

					CopyResource(source, destination);
				}
			}
		}

		/// <summary>
		/// Returns all members of a folder resource. Uses the depth property to get all subfolders.
		/// </summary>
		/// <param name="folderResource">Folder to find members for.</param>
		/// <param name="resources">All members.</param>
		protected void GetFolderMembers(FolderResource folderResource, ref ArrayList resources)
		{
			AssertionUtil.AssertNotNull(folderResource, "A folderResource is required.");
			AssertionUtil.AssertNotNull(resources, "A resources is required.");

			// Depth "0" adds nothing, and "infinity" recurses into subfolders. Any other value,
			// such as "1", adds only direct members. A member name without a stored resource fails
			// the assertion.
			if (DEPTH_0.Equals(Depth))
				return;

			foreach (string member in folderResource.Members)
			{
				string[] memberResourcePath = ArrayUtil.AddToArray(folderResource.ResourcePath, member);
				Resource memberResource = webDavEngine.GetResource(memberResourcePath);
				AssertionUtil.AssertNotNull(memberResource, "Folder member=[" + member + "] path=[" +
				                                            String.Join("/", memberResourcePath) + "] not found.");
				resources.Add(memberResource);

				if (memberResource is FolderResource && DEPTH_INFINITY.Equals(Depth))
					GetFolderMembers((FolderResource)memberResource, ref resources);

			}
		}

		/// <summary>
		/// Determines if the specified resource is locked (enforces inheritance of locks).
		/// </summary>
		/// <param name="resource">Resource to check status for.</param>		
		protected bool IsLocked(Resource resource)
		{
			AssertionUtil.AssertNotNull(resource, "A resource is required.");
			// Locks on the resource itself and deep locks on its ancestors both count. A single
			// submitted token that matches any one of them makes the resource unlocked for this
			// request.
			ResourceLock[] locks = GetLocks(resource, true);

			// no locks found for this resource
			if (locks.Length == 0)
			{
				return false;
			}

			// look for the lock token in the locks we found for this resource
			for (int i = 0; i < locks.Length; i++)
			{
				ResourceLock resourceLock = locks[i];
				if (ArrayUtil.ArrayContainsValue(LockTokens, resourceLock.Token))
				{
					// resource is locked but we have a valid token, so its not really locked for the request
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the resource locks as specified by resource.
		/// </summary>
		/// <param name="resource">The resource we need locks for.</param>
		/// <param name="lookUp">
		/// Specifies whether search should traverse 
		/// only to current <param name="resource"></param>resource or it should also go to parent paths.
		/// </param>
		/// <returns>List of resource locks.</returns>
		protected ResourceLock[] GetLocks(Resource resource, bool lookUp)
		{
			AssertionUtil.AssertNotNull(resource, "A resource is required.");
			ArrayList resourceLocks = new ArrayList();
			string[] resourcePath = resource.ResourcePath;
			// With lookUp the loop walks from the resource's own path up to the root, e.g.
			// ["a","b"] checks ["a","b"], then ["a"], then []. Without lookUp only the own path is
			// checked. Locks on ancestors count only when Deep, while locks on the path itself
			// always count.
			for (int i = resourcePath.Length; i >= (lookUp ? 0 : resourcePath.Length); i--)
			{
				string[] path = (i > 0)
				                	? ArrayUtil.GetSubArray(resourcePath, 0, i)
				                	: new String[] {};
				// Get all locks including expired ones.
				ResourceLock[] locks = webDavEngine.GetLocks(path);
				for (int j = 0; locks != null && j < locks.Length; j++)
				{
					ResourceLock resourceLock = locks[j];
					if (resourceLock != null)
					{
						// Expired locks are deleted from the store as a side effect of this lookup
						// and are never returned.
						if (resourceLock.Expires < DateTime.Now)
						{
							webDavEngine.DeleteLock(resourceLock);
						}
						else if (i == resourcePath.Length || resourceLock.Deep)
						{
							resourceLocks.Add(resourceLock);
						}
					}
				}
			}
			ResourceLock[] sendResourceLocks = new ResourceLock[resourceLocks.Count];
			resourceLocks.CopyTo(sendResourceLocks);
			return
				sendResourceLocks;
		}

		/// <summary>
		/// Returns an array of members of the folder resource that are locked.
		/// Respects the depth property of the locks.
		/// Only checks one level down.
		/// </summary>
		/// <param name="folderResource"></param>
		/// <returns></returns>
		protected Resource[] GetLockedMembers(FolderResource folderResource)
		{
			// Recurses into every subfolder, so descendants at any depth are reported. A member is
			// reported when it holds a live lock and no token of the scanned locks was submitted.
			ArrayList resources = new ArrayList();
			string[] members = folderResource.Members;
			foreach (string member in members)
			{
				string[] memberResourcePath = ArrayUtil.AddToArray(folderResource.ResourcePath, member);
				Resource memberResource = webDavEngine.GetResource(memberResourcePath);
				bool isLocked = false;
				bool isOwned = false;
				ResourceLock[] locks = webDavEngine.GetLocks(memberResourcePath);
				for (int i = 0; locks != null && i < locks.Length; i++)
				{
					ResourceLock resourceLock = locks[i];
					if (resourceLock != null)
					{
						if (resourceLock.Expires < DateTime.Now)
						{
							webDavEngine.DeleteLock(resourceLock);
						}
						else
						{
							isLocked = true;
							isOwned = isOwned || ArrayUtil.ArrayContainsValue(LockTokens, resourceLock.Token);
							// Scanning stops at the first live exclusive lock, so ownership rests
							// only on the locks scanned up to that point.
							if (resourceLock.Exclusive) break;
						}
					}
				}
				if (isLocked && !isOwned)
				{
					resources.Add(memberResource);
				}

				if (memberResource is FolderResource)
				{
					Resource[] lockedDescendants = GetLockedMembers((FolderResource)memberResource);
					foreach (Resource lockedDescendant in lockedDescendants)
					{
						resources.Add(lockedDescendant);
					}
				}
			}
			Resource[] lockedMembers = new Resource[resources.Count];
			resources.CopyTo(lockedMembers);
			return
				lockedMembers;
		}

		/// <summary>
		/// Updates the specified <see cref="Resource"></see>s properties as specified by the list of elements
		/// given. The results are all set or all fail so no partial updated are done.
		/// </summary>
		/// <param name="propertyXml">XML document containing the properties to update.</param>
		/// <returns></returns>
		protected bool SetResourceProperties(Resource resource, string propertyXml)
		{
			AssertionUtil.AssertNotNull(resource, "A resource is required.");
			AssertionUtil.AssertNotNullOrEmpty(propertyXml, " propertyXml is required.");

			// Returns false when the body does not parse, or when any set or remove element has no
			// properties inside its prop element.
			XmlElement root = XmlUtil.ParseXml(propertyXml);
			if (root == null)
			{
				return false;
			}

			// Get list of properties to add.
			XmlElement[] setProperties = XmlUtil.GetChildElements(root, "set");
			// All set elements are handled before any remove element. A property named in both
			// therefore ends up removed, whatever their order in the body.
			foreach (XmlElement setElement in setProperties)
			{
				XmlElement propElement = XmlUtil.GetChildElement(setElement, "prop");
				XmlElement[] propertyElements = propElement != null ? XmlUtil.GetChildElements(propElement) : new XmlElement[0];
				if (propertyElements.Length == 0)
				{
					return false;
				}

				foreach (XmlElement propertyElement in propertyElements)
				{
					bool propertyUpdated = false;

					// Change last modified and creation time as in live properties.
					if (StringUtil.IsEqual(XML_DAV_NS, propertyElement.NamespaceURI))
					{
						propertyUpdated = true;
						if (StringUtil.IsEqual(LIVE_PROPERTY_CREATION_DATE, propertyElement.LocalName))
						{
							resource.Created = DateUtil.ParseISODate(propertyElement.InnerXml);
						}
						else if (StringUtil.IsEqual(LIVE_PROPERTY_GETLASTMODIFIED, propertyElement.LocalName))
						{
							resource.Modified = DateUtil.ParseHttpDate(propertyElement.InnerXml);
						}
						else
						{
							propertyUpdated = false;
						}
					}

					// Try to update resource properties.
					if (!propertyUpdated)
					{
						// Properties match on both local name and namespace URI. The value kept is
						// the element's InnerXml, so child markup is stored as is.
						foreach (ResourceProperty resourceProperty in resource.ResourceProperties)
						{
							if (StringUtil.IsEqual(resourceProperty.Name, propertyElement.LocalName) &&
							    StringUtil.IsEqual(resourceProperty.Namespace, propertyElement.NamespaceURI))
							{
								propertyUpdated = true;
								resourceProperty.Value = propertyElement.InnerXml;
							}
						}

						// If property does not exist add new.
						if (!propertyUpdated)
						{
							// Appends one entry by copying into an array one longer than the
							// current one.
							ResourceProperty[] newResourceProperties =
								new ResourceProperty[resource.ResourceProperties.Length + 1];
							resource.ResourceProperties.CopyTo(newResourceProperties, 0);

							// Add new one.
							newResourceProperties[resource.ResourceProperties.Length] =
								new ResourceProperty(propertyElement.LocalName,
								                     propertyElement.NamespaceURI,
								                     propertyElement.InnerXml);

							resource.ResourceProperties = newResourceProperties;
						}
					}
				}
			}

			// Get list of properties to remove.
			XmlElement[] removeProperties = XmlUtil.GetChildElements(root, "remove");
			foreach (XmlElement removeElement in removeProperties)
			{
				XmlElement propElement = XmlUtil.GetChildElement(removeElement, "prop");
				XmlElement[] propertyElements = propElement != null ? XmlUtil.GetChildElements(propElement) : new XmlElement[0];
				if (propertyElements.Length == 0)
				{
					return false;
				}

				foreach (XmlElement propertyElement in propertyElements)
				{
					// Rebuilds the list without the matching entries. Removing a property that
					// does not exist leaves the list unchanged.
					ArrayList newResourceProperties = new ArrayList();
					// Get all the properties that should not be removed.
					for (int i = 0; i < resource.ResourceProperties.Length; i++)
					{
						ResourceProperty resourceProperty = resource.ResourceProperties[i];
						if (!(StringUtil.IsEqual(resourceProperty.Name, propertyElement.LocalName) &&
						      StringUtil.IsEqual(resourceProperty.Namespace, propertyElement.NamespaceURI)))
						{
							newResourceProperties.Add(resourceProperty);
						}
					}

					ResourceProperty[] sendResourceProperties = new ResourceProperty[newResourceProperties.Count];
					newResourceProperties.CopyTo(sendResourceProperties);
					resource.ResourceProperties = sendResourceProperties;
				}
			}

			return true;
		}		
		#endregion

		#region static members section
		protected const string DEPTH_0 = "0";
		protected const string DEPTH_1 = "1";
		protected const string DEPTH_INFINITY = "infinity";
		protected const string XML_DAV_NS = "DAV:";

		protected const string LIVE_PROPERTY_CREATION_DATE = "creationdate";
		protected const string LIVE_PROPERTY_GETLASTMODIFIED = "getlastmodified";
		protected const string LIVE_PROPERTY_DISPLAYNAME = "displayname";
		protected const string LIVE_PROPERTY_SUPPORTEDLOCK = "supportedlock";
		protected const string LIVE_PROPERTY_LOCKDISCOVERY = "lockdiscovery";
		protected const string LIVE_PROPERTY_RESOURCETYPE = "resourcetype";
		protected const string LIVE_PROPERTY_GETCONTENTTYPE = "getcontenttype";
		protected const string LIVE_PROPERTY_GETCONTENTLENGTH = "getcontentlength";

		/// <summary>
		/// List of all supported Dav properties with live properties.
		/// </summary>
		protected static string[] ALL_DAV_PROPERTIES = new []
		                                               	{
		                                               		LIVE_PROPERTY_CREATION_DATE,
		                                               		LIVE_PROPERTY_GETLASTMODIFIED,
		                                               		LIVE_PROPERTY_DISPLAYNAME,
		                                               		LIVE_PROPERTY_SUPPORTEDLOCK,
		                                               		LIVE_PROPERTY_LOCKDISCOVERY,
		                                               		LIVE_PROPERTY_RESOURCETYPE,
		                                               		LIVE_PROPERTY_GETCONTENTTYPE,
		                                               		LIVE_PROPERTY_GETCONTENTLENGTH
		                                               	};
		#endregion
	}
}

/*
 * Checks PROPFIND and PROPPATCH through DavTest.Send. The tests cover live properties computed for
 * each resource, stored properties in other namespaces, depth, propname and prop-list requests,
 * date properties and refused access. Patch wraps property elements in a set request with z bound
 * to urn:z. Value reads the text of the first element with a given local name in any namespace, or
 * null when there is none.
 */
using System;
using System.Web;
using System.Xml;
using SqlWebDAV;
using Xunit;

namespace Galsatix.WebDAV.Tests
{
	public class PropertyTests : DavTest
	{
		/// <summary>
		/// {0} takes the property elements; z is declared here so callers can write
		/// &lt;z:author&gt; without declaring it.
		/// </summary>
		private const string Set = "<D:propertyupdate xmlns:D=\"DAV:\" xmlns:z=\"urn:z\"><D:set><D:prop>{0}</D:prop></D:set></D:propertyupdate>";

		private DavWorkerRequest Patch(string path, string prop)
		{
			return Send("PROPPATCH", path, string.Format(Set, prop));
		}

		private static string Value(DavWorkerRequest response, string name)
		{
			XmlNodeList nodes = Select(response, "//*[local-name()='" + name + "']");
			// Matches by local name only, so "author" and "displayname" are found whatever their
			// namespace.
			return nodes.Count == 0 ? null : nodes[0].InnerText;
		}

		[Fact]
		public void PropFindCreatesTheRootAndListsLiveAndStoredPropertiesToEachDepth()
		{
			// PROPFIND on the root answers 207 even in a fresh database, with an absolute href
			// that includes port 80.
			DavWorkerRequest root = Send("PROPFIND", "/", null);
			Assert.Equal(207, root.Status);
			Assert.Equal("http://localhost:80/", Select(root, "/d:multistatus/d:response/d:href")[0].InnerText);
			Send("MKCOL", "/f", null);
			Send("MKCOL", "/f/g", null);
			Send("PUT", "/f/g/a.txt", "abc", "Content-Type: text/plain");
			Patch("/f/g/a.txt", "<z:author>Ann</z:author>");

			// Depth 0 lists only /f, Depth 1 adds g, and infinity adds g/a.txt as well: 1, 2 and 3
			// responses.
			Assert.Single(Select(Send("PROPFIND", "/f", null, "Depth: 0"), "//d:response"));
			Assert.Equal(2, Select(Send("PROPFIND", "/f", null, "Depth: 1"), "//d:response").Count);
			DavWorkerRequest all = Send("PROPFIND", "/f", null, "Depth: infinity");
			Assert.Equal(3, Select(all, "//d:response").Count);

			DavWorkerRequest file = Send("PROPFIND", "/f/g/a.txt", null);
			foreach (string name in new[] {"creationdate", "getlastmodified", "displayname", "resourcetype", "supportedlock", "lockdiscovery"})
				Assert.Single(Select(file, "//d:prop/d:" + name));
			Assert.Equal("a.txt", Value(file, "displayname"));
			Assert.Equal("text/plain", Value(file, "getcontenttype"));
			// The content length is 3, from the 3-byte body "abc".
			Assert.Equal("3", Value(file, "getcontentlength"));
			Assert.Equal("Ann", Select(file, "//d:prop/*[namespace-uri()='urn:z' and local-name()='author']")[0].InnerText);
			// supportedlock offers two lock entries.
			Assert.Equal(2, Select(file, "//d:supportedlock/d:lockentry").Count);
		}

		[Fact]
		public void PropFindAnswersAPropListOrTheNames()
		{
			Send("PUT", "/a.txt", "abc");
			Patch("/a.txt", "<z:author>Ann</z:author>");

			DavWorkerRequest some = Send("PROPFIND", "/a.txt", "<D:propfind xmlns:D=\"DAV:\" xmlns:z=\"urn:z\"><D:prop><D:getcontentlength/><z:author/></D:prop></D:propfind>");
			// A prop list returns exactly the named properties, live and stored alike.
			Assert.Equal(2, Select(some, "//d:prop/*").Count);
			Assert.Equal("3", Value(some, "getcontentlength"));
			Assert.Equal("Ann", Value(some, "author"));

			DavWorkerRequest names = Send("PROPFIND", "/a.txt", "<D:propfind xmlns:D=\"DAV:\"><D:propname/></D:propfind>");
			// propname gives 9 names for this file, each as an empty element, the stored author
			// among them.
			Assert.Equal(9, Select(names, "//d:prop/*").Count);
			Assert.Single(Select(names, "//d:prop/d:creationdate[not(node())]"));
			Assert.Single(Select(names, "//d:prop/*[namespace-uri()='urn:z' and local-name()='author' and not(node())]"));
		}

		[Fact]
		public void PropFindRefusesWhatIsMissingOrBad()
		{
			Assert.Equal(404, Send("PROPFIND", "/missing", null).Status);
			// Malformed XML in the body answers 400.
			Assert.Equal(400, Send("PROPFIND", "/", "<D:propfind").Status);
		}

		[Fact]
		public void PropPatchSetsAndRemovesStoredPropertiesAndTheDates()
		{
			Send("PUT", "/a.txt", "abc");
			Assert.Equal(200, Patch("/a.txt", "<z:author>Ann</z:author><z:editor>Eve</z:editor>").Status);
			// Setting a property again replaces its value, and properties set earlier are kept.
			Assert.Equal(200, Patch("/a.txt", "<z:author>Bob</z:author>").Status);
			DavWorkerRequest stored = Send("PROPFIND", "/a.txt", null);
			Assert.Equal("Bob", Value(stored, "author"));
			Assert.Equal("Eve", Value(stored, "editor"));

			// getlastmodified is an HTTP date, in GMT on a server in any zone.
			string zone = Environment.GetEnvironmentVariable("TZ");
			// Runs the date checks in a zone far from GMT, so that any shift to or from local time
			// would change the values read back.
			Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
			// Makes TimeZoneInfo read TZ afresh; it is called again after restoring, so later
			// tests see the old zone.
			TimeZoneInfo.ClearCachedData();
			try
			{
				Assert.Equal(200, Patch("/a.txt", "<D:creationdate>2001-02-03T04:05:06</D:creationdate>").Status);
				Assert.Equal(200, Patch("/a.txt", "<D:getlastmodified>Mon, 04 Mar 2002 05:06:07 GMT</D:getlastmodified>").Status);
				DavWorkerRequest dates = Send("PROPFIND", "/a.txt", null);
				// creationdate comes back exactly as it was set, and getlastmodified in the same
				// form it was given.
				Assert.Equal("2001-02-03T04:05:06", Value(dates, "creationdate"));
				Assert.Equal("Mon, 04 Mar 2002 05:06:07 GMT", Value(dates, "getlastmodified"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
			// Setting the dates leaves the file's content unchanged.
			Assert.Equal("abc", Send("GET", "/a.txt", null).BodyText);

			// A single remove request drops both stored properties.
			Assert.Equal(200, Send("PROPPATCH", "/a.txt", "<D:propertyupdate xmlns:D=\"DAV:\" xmlns:z=\"urn:z\"><D:remove><D:prop><z:author/><z:editor/></D:prop></D:remove></D:propertyupdate>").Status);
			DavWorkerRequest removed = Send("PROPFIND", "/a.txt", null);
			Assert.Null(Value(removed, "author"));
			Assert.Null(Value(removed, "editor"));
		}

		/// <summary>
		/// The SqlWebDAVEngine's storage without update access.
		/// </summary>
		private class NoUpdateEngine : WebDAVEngine
		{
			private readonly WebDAVEngine store = new SqlWebDAVEngine();
			public override Resource GetResource(string[] resourcePath) { return store.GetResource(resourcePath); }
			public override void UpdateResource(Resource resource) { store.UpdateResource(resource); }
			public override void DeleteResource(Resource resource) { store.DeleteResource(resource); }
			public override ResourceLock[] GetLocks(string[] resourcePath) { return store.GetLocks(resourcePath); }
			public override void UpdateLock(ResourceLock resourceLock) { store.UpdateLock(resourceLock); }
			public override void DeleteLock(ResourceLock resourceLock) { store.DeleteLock(resourceLock); }
			/// <summary>
			/// Grants every access except Update, and forwards storage to an ordinary
			/// SqlWebDAVEngine on the test's database.
			/// </summary>
			public override bool HasResourceAccess(HttpContext httpContext, Resource resource, ResourceAccess resourceAccess) { return resourceAccess != ResourceAccess.Update; }
		}

		[Fact]
		public void PropPatchNeedsUpdateAccess()
		{
			Send("PUT", "/a.txt", "abc");
			// The PUT ran under the default engine; the swapped engine handles only what follows.
			Engine = new NoUpdateEngine();
			Assert.Equal(403, Patch("/a.txt", "<z:author>Ann</z:author>").Status);
			// The refused patch stores nothing.
			Assert.Null(Value(Send("PROPFIND", "/a.txt", null), "author"));
		}

		[Fact]
		public void PropPatchRefusesAnEmptyOrBadBody()
		{
			Send("PUT", "/a.txt", "abc");
			// No body, malformed XML or a set with an empty prop answers 400.
			Assert.Equal(400, Send("PROPPATCH", "/a.txt", null).Status);
			Assert.Equal(400, Send("PROPPATCH", "/a.txt", "<D:propertyupdate").Status);
			Assert.Equal(400, Send("PROPPATCH", "/a.txt", "<D:propertyupdate xmlns:D=\"DAV:\"><D:set><D:prop/></D:set></D:propertyupdate>").Status);
			// A resource that does not exist answers 404.
			Assert.Equal(404, Patch("/missing.txt", "<z:author>Ann</z:author>").Status);
		}
	}
}

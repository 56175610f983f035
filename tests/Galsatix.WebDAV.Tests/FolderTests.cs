/*
 * Exercises folder handling through DavTest.Send: MKCOL, COPY, MOVE and DELETE on a small tree
 * built by MakeTree. Each test then checks status codes and what GET and PROPFIND find afterwards.
 * Each test starts from an empty database, so the tree exists only in the test that builds it.
 */
using Xunit;

namespace Galsatix.WebDAV.Tests
{
	public class FolderTests : DavTest
	{
		private const string To = "Destination: http://localhost";

		/// <summary>
		/// The root, a folder /a with a.txt and a subfolder s with s.txt, and a stored property on /a/s.
		/// </summary>
		private void MakeTree()
		{
			Send("PROPFIND", "/", null, "Depth: 0");
			Send("MKCOL", "/a", null);
			Send("PUT", "/a/a.txt", "A");
			Send("MKCOL", "/a/s", null);
			Send("PUT", "/a/s/s.txt", "S");
			// The stored property on a subfolder lets COPY be checked for carrying properties down
			// the tree.
			Send("PROPPATCH", "/a/s", "<D:propertyupdate xmlns:D=\"DAV:\"><D:set><D:prop><z:color xmlns:z=\"urn:z\">red</z:color></D:prop></D:set></D:propertyupdate>");
		}

		[Fact]
		public void MkColCreatesAFolderOnce()
		{
			Assert.Equal(201, Send("MKCOL", "/f", null).Status);
			Assert.Equal(201, Send("MKCOL", "/f/g", null).Status);
			// A second MKCOL on the same path answers 405, a missing parent 409 and the root 403.
			Assert.Equal(405, Send("MKCOL", "/f", null).Status);
			Assert.Equal(409, Send("MKCOL", "/missing/g", null).Status);
			Assert.Equal(403, Send("MKCOL", "/", null).Status);
			// MKCOL with any body answers 415, and the folder is not created, as the following 404
			// shows.
			Assert.Equal(415, Send("MKCOL", "/h", "not xml").Status);
			Assert.Equal(404, Send("PROPFIND", "/h", null).Status);
			// The new nested folder reports a collection resourcetype.
			Assert.Single(Select(Send("PROPFIND", "/f/g", null), "//d:resourcetype/d:collection"));
		}

		[Fact]
		public void CopyCopiesAFolderTree()
		{
			MakeTree();
			// Copying a folder copies its files, subfolders and stored properties, and leaves the
			// source in place.
			Assert.Equal(201, Send("COPY", "/a", null, To + "/b").Status);
			Assert.Equal("S", Send("GET", "/b/s/s.txt", null).BodyText);
			Assert.Equal("A", Send("GET", "/a/a.txt", null).BodyText);
			Assert.Equal("red", Select(Send("PROPFIND", "/b/s", null, "Depth: 0"), "//*[local-name()='color']")[0].InnerText);

			Send("PUT", "/a/a.txt", "A2");
			// Copying onto an existing file answers 204 and replaces its content; copying to a new
			// name answers 201.
			Assert.Equal(204, Send("COPY", "/a/a.txt", null, To + "/b/a.txt").Status);
			Assert.Equal("A2", Send("GET", "/b/a.txt", null).BodyText);
			Assert.Equal(201, Send("COPY", "/a/a.txt", null, To + "/b/c+d%25.txt").Status);
			// The Destination is decoded once: "c+d%25.txt" is stored as "c+d%.txt", with "+" kept
			// literal.
			Assert.Equal("c+d%.txt", Select(Send("PROPFIND", "/b/c+d%.txt", null), "//d:displayname")[0].InnerText);
		}

		[Fact]
		public void CopyRefusesBadDestinations()
		{
			MakeTree();
			Assert.Equal(400, Send("COPY", "/a/a.txt", null).Status);
			// A copy onto itself, or of a folder into its own subtree, answers 403. The root as
			// target answers 400, a missing source 404 and a missing target parent 409.
			Assert.Equal(403, Send("COPY", "/a/a.txt", null, To + "/a/a.txt").Status);
			Assert.Equal(403, Send("COPY", "/a", null, To + "/a/s/b").Status);
			Assert.Equal(400, Send("COPY", "/a/a.txt", null, To + "/").Status);
			Assert.Equal(404, Send("COPY", "/missing.txt", null, To + "/b.txt").Status);
			Assert.Equal(409, Send("COPY", "/a/a.txt", null, To + "/missing/a.txt").Status);
			// Overwrite: F with an existing target answers 412 and leaves the target unchanged.
			Assert.Equal(412, Send("COPY", "/a/a.txt", null, To + "/a/s/s.txt", "Overwrite: F").Status);
			Assert.Equal("S", Send("GET", "/a/s/s.txt", null).BodyText);
		}

		[Fact]
		public void MoveMovesAFolderTreeAndTheSourceIsGone()
		{
			MakeTree();
			// A refused move into the folder's own subtree leaves the tree intact.
			Assert.Equal(403, Send("MOVE", "/a", null, To + "/a/s/b").Status);
			Assert.Equal("S", Send("GET", "/a/s/s.txt", null).BodyText);
			Assert.Equal(201, Send("MOVE", "/a", null, To + "/b").Status);
			Assert.Equal("S", Send("GET", "/b/s/s.txt", null).BodyText);
			// After the move, neither the source folder nor its members can be found.
			Assert.Equal(404, Send("PROPFIND", "/a", null).Status);
			Assert.Equal(404, Send("GET", "/a/s/s.txt", null).Status);

			Send("PUT", "/c.txt", "C");
			Assert.Equal(412, Send("MOVE", "/c.txt", null, To + "/b/a.txt", "Overwrite: F").Status);
			// Without Overwrite: F, moving onto an existing file answers 204, replaces its content
			// and removes the source.
			Assert.Equal(204, Send("MOVE", "/c.txt", null, To + "/b/a.txt").Status);
			Assert.Equal("C", Send("GET", "/b/a.txt", null).BodyText);
			Assert.Equal(404, Send("GET", "/c.txt", null).Status);
			Assert.Equal(400, Send("MOVE", "/b/a.txt", null).Status);
			Assert.Equal(403, Send("MOVE", "/b/a.txt", null, To + "/b/a.txt").Status);
			Assert.Equal(409, Send("MOVE", "/b/a.txt", null, To + "/missing/a.txt").Status);
			Assert.Equal(404, Send("MOVE", "/missing.txt", null, To + "/d.txt").Status);
		}

		[Fact]
		public void DeleteRemovesAFileOrAFolderTree()
		{
			MakeTree();
			Assert.Equal(204, Send("DELETE", "/a/a.txt", null).Status);
			Assert.Equal(404, Send("GET", "/a/a.txt", null).Status);
			Assert.Equal(404, Send("DELETE", "/a/a.txt", null).Status);
			// DELETE with Depth 0 on a folder answers 400; without a Depth header the whole
			// subtree is removed.
			Assert.Equal(400, Send("DELETE", "/a", null, "Depth: 0").Status);
			Assert.Equal(204, Send("DELETE", "/a", null).Status);
			Assert.Equal(404, Send("GET", "/a/s/s.txt", null).Status);
			Assert.Equal(404, Send("PROPFIND", "/a/s", null).Status);
			// The root answers with a single response, so nothing of /a is listed any more.
			Assert.Single(Select(Send("PROPFIND", "/", null), "//d:response"));
		}
	}
}

/*
 * Checks that folders, file bytes, content type, dead properties and an exclusive lock written
 * through one engine are still served by a new engine, and that command creation rejects a null
 * context.
 */
using System;
using System.IO;
using Galsatix.WebDAV.Commands;
using SqlWebDAV;
using Xunit;

namespace Galsatix.WebDAV.Tests
{
	public class StorageTests : DavTest
	{
		[Fact]
		public void EverythingIsInTheConfiguredDatabaseAfterARestart()
		{
			Send("PROPFIND", "/", null);
			Send("MKCOL", "/f", null);
			// The body holds NUL and 0xFF characters, so the later GET checks a binary round trip.
			Send("PUT", "/f/a.bin", "\u0000\u00ff\u0001", "Content-Type: application/x-test");
			Send("PROPPATCH", "/f", "<D:propertyupdate xmlns:D=\"DAV:\"><D:set><D:prop><z:a xmlns:z=\"urn:z\">1</z:a></D:prop></D:set></D:propertyupdate>");
			string ifHeader = Lock("/f", "exclusive");
			// Two names whose string hash codes are alike on Mono: each keeps its own resource.
			Send("PUT", "/f68372.txt", "one");
			Send("PUT", "/f76709.txt", "two");
			Assert.True(new FileInfo(DataPath + "webdav.db").Length > 0);

			// A fresh engine keeps none of the earlier state in memory, so every assertion below
			// must read stored data.
			Engine = new SqlWebDAVEngine();
			DavWorkerRequest get = Send("GET", "/f/a.bin", null);
			Assert.Equal("\u0000\u00ff\u0001", get.BodyText);
			Assert.StartsWith("application/x-test", get.Headers["Content-Type"]);
			DavWorkerRequest folder = Send("PROPFIND", "/f", null, "Depth: 0");
			Assert.Equal("1", Select(folder, "//*[local-name()='a']")[0].InnerText);
			Assert.Equal("me", Select(folder, "//d:activelock/d:owner")[0].InnerText);
			Assert.Equal("one", Send("GET", "/f68372.txt", null).BodyText);
			Assert.Equal("two", Send("GET", "/f76709.txt", null).BodyText);
			// Five responses: root, /f, /f/a.bin and the two text files.
			Assert.Equal(5, Select(Send("PROPFIND", "/", null, "Depth: infinity"), "//d:response").Count);
			// 423 shows the stored lock on /f still blocks a PUT without an If header.
			Assert.Equal(423, Send("PUT", "/f/a.bin", "new").Status);
			// Drops the first four characters and the parentheses of the If value to send the bare
			// lock token.
			Assert.Equal(204, Send("UNLOCK", "/f", null, "Lock-Token: " + ifHeader.Substring(4).Trim('(', ')')).Status);
		}

		[Fact]
		public void CommandsNeedAContext()
		{
			Assert.Equal("An httpContext is required.", Assert.Throws<ArgumentException>(() => CommandFactory.CreateCommand(Engine, null)).Message);
		}
	}
}

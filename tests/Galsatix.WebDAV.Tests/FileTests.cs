/*
 * Drives PUT, GET, HEAD and OPTIONS through DavTest.Send against a fresh database for each test,
 * and checks status codes, stored bodies and the content type the engine reports.
 */
using Xunit;

namespace Galsatix.WebDAV.Tests
{
	public class FileTests : DavTest
	{
		[Fact]
		public void OptionsNamesTheMethods()
		{
			DavWorkerRequest options = Send("OPTIONS", "/", null);
			Assert.Equal(200, options.Status);
			Assert.Contains("PROPFIND", options.Headers["Allow"]);
			Assert.Contains("LOCK", options.Headers["Allow"]);
		}

		[Fact]
		public void PutStoresTheFileAndGetReadsItBack()
		{
			// The first PUT to a path answers 201. The type given in Content-Type is kept, and GET
			// returns it as the start of its Content-Type.
			Assert.Equal(201, Send("PUT", "/a.txt", "hello", "Content-Type: text/x-test; charset=utf-8").Status);
			DavWorkerRequest get = Send("GET", "/a.txt", null);
			Assert.Equal(200, get.Status);
			Assert.Equal("hello", get.BodyText);
			Assert.StartsWith("text/x-test", get.Headers["Content-Type"]);

			// The host hands on the path decoded: it is not decoded again.
			Send("PUT", "/a+b%41.txt", "plus");
			// Neither "%41" becomes "A" nor "+" a space, so only the literal name finds the file
			// and "/a bA.txt" is a different, absent resource.
			Assert.Equal("plus", Send("GET", "/a+b%41.txt", null).BodyText);
			Assert.Equal(404, Send("GET", "/a bA.txt", null).Status);
		}

		[Fact]
		public void PutTakesTheTypeFromTheExtensionAndOverwrites()
		{
			// The later PUT without Content-Type takes its type from the extension, matched
			// regardless of case (".PNG" gives image/png), replacing the image/gif given here.
			Send("PUT", "/a.PNG", "first", "Content-Type: image/gif");
			// A PUT to an existing file answers 204.
			Assert.Equal(204, Send("PUT", "/a.PNG", "second").Status);
			DavWorkerRequest get = Send("GET", "/a.PNG", null);
			Assert.Equal("second", get.BodyText);
			Assert.StartsWith("image/png", get.Headers["Content-Type"]);
			Send("PUT", "/b.unknown", "x");
			Assert.StartsWith("application/octet-stream", Send("GET", "/b.unknown", null).Headers["Content-Type"]);
		}

		[Fact]
		public void PutAndGetRefuseWhatIsNoFile()
		{
			Send("MKCOL", "/f", null);
			// A missing parent folder answers 409. A folder as the target of PUT or GET, the root
			// included, answers 400.
			Assert.Equal(409, Send("PUT", "/missing/a.txt", "x").Status);
			Assert.Equal(400, Send("PUT", "/", "x").Status);
			Assert.Equal(400, Send("PUT", "/f", "x").Status);
			Assert.Equal(404, Send("GET", "/missing.txt", null).Status);
			Assert.Equal(400, Send("GET", "/f", null).Status);
			Assert.Equal(404, Send("HEAD", "/missing.txt", null).Status);
		}

		[Fact]
		public void HeadGivesLengthAndTypeWithoutTheBody()
		{
			Send("PUT", "/f.html", "<p>12345</p>");
			DavWorkerRequest head = Send("HEAD", "/f.html", null);
			Assert.Equal(200, head.Status);
			// HEAD reports the stored length, 12 bytes for "<p>12345</p>", but sends no body.
			Assert.Equal("12", head.Headers["Content-Length"]);
			Assert.StartsWith("text/html", head.Headers["Content-Type"]);
			Assert.Equal("", head.BodyText);
		}
	}
}

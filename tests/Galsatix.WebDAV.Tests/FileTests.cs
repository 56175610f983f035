using Xunit;

namespace Galsatix.WebDAV.Tests
{
	public class FileTests : DavTest
	{
		[Fact]
		public void PutStoresTheFileAndGetReadsItBack()
		{
			Assert.Equal(201, Send("PUT", "/a.txt", "hello", "Content-Type: text/x-test").Status);
			DavWorkerRequest get = Send("GET", "/a.txt", (string)null);
			Assert.Equal(200, get.Status);
			Assert.Equal("hello", get.BodyText);
			Assert.StartsWith("text/x-test", get.Headers["Content-Type"]);
		}
	}
}

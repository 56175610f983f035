/*
 * Checks start-up and tracing. One test sends a request through SqlWebDAVHandler itself, where the
 * licence check runs. The other reads the trace log that the engine writes to galsatix-log.txt in
 * the application folder.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Web;
using SqlWebDAV;
using Xunit;

namespace Galsatix.WebDAV.Tests
{
	public class StartTests : DavTest
	{
		private string Log
		{
			// Empty when no log file exists.
			get { return File.Exists(AppPath + "galsatix-log.txt") ? File.ReadAllText(AppPath + "galsatix-log.txt") : ""; }
		}

		[Fact]
		public void WithoutALicenceEveryRequestGets500AndTheTraceSaysWhy()
		{
			File.Delete(AppPath + "galsatix-log.txt");
			DavWorkerRequest request = new DavWorkerRequest(AppPath, "OPTIONS", "/", null, new Dictionary<string, string>());
			HttpContext context = new HttpContext(request);
			HttpContext.Current = context;

			// Unlike DavTest.Send, this goes through the handler, so the licence check runs before
			// any command; without a licence, no Allow header is sent.
			new SqlWebDAVHandler().ProcessRequest(context);
			context.Response.Flush();

			Assert.Equal(500, request.Status);
			Assert.False(request.Headers.ContainsKey("Allow"));
			Assert.Contains("The licence is invalid.", Log);
			Assert.Contains("VERBOSE - WebDAVEngine performing licence check.", Log);
		}

		[Fact]
		public void VerboseTraceHasTheRequestPathsAndInfoHasNone()
		{
			File.Delete(AppPath + "galsatix-log.txt");
			Send("COPY", "/a/b.txt", null, "Destination: http://localhost/c%20d.txt");
			// At the default trace level nothing is logged.
			Assert.Equal("", Log);

			Engine.TraceLevel = TraceLevel.Verbose;
			Send("COPY", "/a/b.txt", null, "Destination: http://localhost/c%20d.txt");
			// Verbose tracing logs the paths: the Destination's "%20" appears decoded as a space,
			// and the repository URL includes port 80.
			Assert.Contains("VERBOSE - Request paths : resourcepath=[a/b.txt] destinationpath=[c d.txt] applicationpath=[/] repositoryurl=[http://localhost:80/].", Log);
		}
	}
}

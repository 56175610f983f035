/*
 * Serves one request to ASP.NET's HttpContext entirely in memory. The constructor fixes the
 * method, path, body and headers, and the runtime pulls them out through the Get overrides. The
 * runtime then pushes the status, headers and body back through the Send overrides into the public
 * fields that the tests check. Virtual paths map into the folder given as appPath, with the
 * virtual application root at "/". The body is handed over whole as preloaded, so nothing is read
 * later. Responses sent from files throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;

namespace Galsatix.WebDAV.Tests
{
	/// <summary>
	/// An HTTP request of the tests' own: method, path, headers and body in; status, headers and body out.
	/// </summary>
	public class DavWorkerRequest : HttpWorkerRequest
	{
		private readonly string method;
		private readonly string path;
		private readonly string appPath;
		private readonly byte[] body;
		/// <summary>
		/// Case-insensitive, so a header passed as "content-type" is still found under its known
		/// name "Content-Type". A later header with the same name replaces the earlier one.
		/// </summary>
		private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public DavWorkerRequest(string appPath, string method, string path, byte[] body, IDictionary<string, string> headers)
		{
			this.appPath = appPath;
			this.method = method;
			this.path = path;
			// A null body becomes an empty array, so GetPreloadedEntityBody never returns null.
			this.body = body ?? new byte[0];
			foreach (KeyValuePair<string, string> header in headers) requestHeaders[header.Key] = header.Value;
			// Host is set after the caller's headers, so it replaces any Host passed in.
			// Content-Length is added only for a non-empty body, and then replaces any value the
			// caller gave.
			requestHeaders["Host"] = "localhost";
			if (this.body.Length > 0) requestHeaders["Content-Length"] = this.body.Length.ToString();
		}

		/// <summary>
		/// Set by SendStatus when the response is flushed; DavTest.Send then overwrites it with the
		/// command's own status code.
		/// </summary>
		public int Status;
		public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public readonly MemoryStream Body = new MemoryStream();

		public override string GetUriPath() { return path; }
		public override string GetQueryString() { return ""; }
		public override string GetRawUrl() { return path; }
		public override string GetHttpVerbName() { return method; }
		public override string GetHttpVersion() { return "HTTP/1.0"; }
		public override string GetRemoteAddress() { return "127.0.0.1"; }
		public override int GetRemotePort() { return 50000; }
		public override string GetLocalAddress() { return "127.0.0.1"; }
		public override int GetLocalPort() { return 80; }
		public override string GetServerName() { return "localhost"; }
		public override string GetAppPath() { return "/"; }
		public override string GetAppPathTranslated() { return appPath; }
		public override string GetFilePath() { return path; }
		public override string GetFilePathTranslated() { return MapPath(path); }
		/// <summary>
		/// Leading slashes are stripped so Path.Combine does not treat the virtual path as rooted:
		/// "/a/b.txt" with appPath ".../app/" gives ".../app/a/b.txt".
		/// </summary>
		public override string MapPath(string virtualPath) { return Path.Combine(appPath, virtualPath.TrimStart('/')); }

		public override string GetKnownRequestHeader(int index)
		{
			string value;
			// Turns the runtime's known-header index into its name and looks that name up; a
			// header that was not given yields null.
			return requestHeaders.TryGetValue(GetKnownRequestHeaderName(index), out value) ? value : null;
		}

		public override string GetUnknownRequestHeader(string name)
		{
			string value;
			return requestHeaders.TryGetValue(name, out value) ? value : null;
		}

		public override string[][] GetUnknownRequestHeaders()
		{
			List<string[]> unknown = new List<string[]>();
			// Only headers that HttpWorkerRequest has no index for are listed here, so known ones
			// such as Host are not reported a second time.
			foreach (KeyValuePair<string, string> header in requestHeaders)
				if (GetKnownRequestHeaderIndex(header.Key) < 0) unknown.Add(new[] {header.Key, header.Value});
			return unknown.ToArray();
		}

		public override byte[] GetPreloadedEntityBody() { return body; }
		/// <summary>
		/// Because the whole body counts as preloaded, the runtime takes only the preloaded bytes,
		/// and ReadEntityBody can return 0.
		/// </summary>
		public override bool IsEntireEntityBodyIsPreloaded() { return true; }
		public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

		public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
		/// <summary>
		/// Stored under HttpWorkerRequest's known response header names, so tests can look up
		/// "Content-Type" or "Allow"; a repeated header keeps its last value.
		/// </summary>
		public override void SendKnownResponseHeader(int index, string value) { Headers[GetKnownResponseHeaderName(index)] = value; }
		public override void SendUnknownResponseHeader(string name, string value) { Headers[name] = value; }
		/// <summary>
		/// Appends, so several flushes collect into one body.
		/// </summary>
		public override void SendResponseFromMemory(byte[] data, int length) { Body.Write(data, 0, length); }
		public override void SendResponseFromFile(string filename, long offset, long length) { throw new NotSupportedException(); }
		public override void SendResponseFromFile(IntPtr handle, long offset, long length) { throw new NotSupportedException(); }
		public override void FlushResponse(bool finalFlush) { }
		public override void EndOfRequest() { }

		public string BodyText
		{
			// Decodes the whole collected body as UTF-8 on every read.
			get { return Encoding.UTF8.GetString(Body.ToArray()); }
		}
	}
}

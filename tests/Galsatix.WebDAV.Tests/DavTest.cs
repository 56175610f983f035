extern alias stub;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using Galsatix.WebDAV.Commands;
using SqlWebDAV;
using stub::System.Data.SqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galsatix.WebDAV.Tests
{
	/// <summary>
	/// Runs requests behind the licence check, as the engine does, against a SqlWebDAVEngine. The application
	/// root is a folder with the shipped web.config; each test has a fresh database made from the shipped schema
	/// in a data folder of its own.
	/// </summary>
	public abstract class DavTest : IDisposable
	{
		/// <summary>
		/// Shared by every test; the static constructor rebuilds it once per run.
		/// </summary>
		protected static readonly string AppPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app") + Path.DirectorySeparatorChar;
		protected readonly string DataPath = NewFolder();
		protected WebDAVEngine Engine = new SqlWebDAVEngine();

		static DavTest()
		{
			// A folder left from an earlier run is removed first, because File.Copy throws when
			// the target file exists.
			if (Directory.Exists(AppPath)) Directory.Delete(AppPath, true);
			Directory.CreateDirectory(AppPath);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web.config"), AppPath + "web.config");
			// Set as an ASP.NET host sets them, so requests resolve against this folder as the
			// application root "/".
			AppDomain.CurrentDomain.SetData(".appPath", AppPath);
			AppDomain.CurrentDomain.SetData(".appVPath", "/");
			// As Mono's ASP.NET hosts mark their application domain: configuration then comes from web.config.
			AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
		}

		private static string NewFolder()
		{
			string path = Path.Combine(Path.GetTempPath(), "galsatix-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(path);
			return path;
		}

		protected DavTest()
		{
			// DataDirectory and HttpContext.Current are process-wide, so tests must run one at a
			// time, as the assembly attribute makes them.
			AppDomain.CurrentDomain.SetData("DataDirectory", DataPath);
			using (SqlConnection cn = new SqlConnection("Data Source=" + DataPath + "webdav.db"))
			{
				cn.Open();
				SqlCommand cmd = cn.CreateCommand();
				// The whole schema file goes in as one command text.
				cmd.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
				cmd.ExecuteNonQuery();
			}
		}

		public void Dispose()
		{
			// Clears the context that Send set, so it cannot carry over into the next test.
			HttpContext.Current = null;
			Directory.Delete(DataPath, true);
		}

		/// <summary>
		/// Sends a request as the engine runs it behind the licence check; each header is given as "Name: value".
		/// </summary>
		protected DavWorkerRequest Send(string method, string path, string body, params string[] headers)
		{
			Dictionary<string, string> headerValues = new Dictionary<string, string>();
			foreach (string header in headers)
			{
				int colon = header.IndexOf(':');
				headerValues[header.Substring(0, colon)] = header.Substring(colon + 1).Trim();
			}
			DavWorkerRequest request = new DavWorkerRequest(AppPath, method, path, body == null ? null : Encoding.UTF8.GetBytes(body), headerValues);
			HttpContext context = new HttpContext(request);
			HttpContext.Current = context;
			Response response = CommandFactory.CreateCommand(Engine, context).Execute(context, Engine);
			context.Response.Flush();
			// The status comes from the command's Response and replaces the one recorded by
			// SendStatus.
			request.Status = response.HttpStatusCode;
			return request;
		}

		/// <summary>
		/// Selects from an XML response body, with the prefix d for DAV:.
		/// </summary>
		protected static XmlNodeList Select(DavWorkerRequest response, string xpath)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(response.BodyText);
			XmlNamespaceManager namespaces = new XmlNamespaceManager(document.NameTable);
			namespaces.AddNamespace("d", "DAV:");
			return document.SelectNodes(xpath, namespaces);
		}

		protected static string LockInfo(string scope, string owner)
		{
			return "<?xml version=\"1.0\"?><D:lockinfo xmlns:D=\"DAV:\"><D:lockscope><D:" + scope + "/></D:lockscope>"
				+ "<D:locktype><D:write/></D:locktype><D:owner>" + owner + "</D:owner></D:lockinfo>";
		}

		/// <summary>
		/// Locks the path and returns its If header.
		/// </summary>
		protected string Lock(string path, string scope, params string[] headers)
		{
			DavWorkerRequest response = Send("LOCK", path, LockInfo(scope, "me"), headers);
			Assert.Equal(200, response.Status);
			// Builds an If header whose only condition is the returned lock token.
			return "If: (" + response.Headers["Lock-Token"] + ")";
		}
	}
}

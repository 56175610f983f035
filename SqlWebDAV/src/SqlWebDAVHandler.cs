/*
 * Passes every ASP.NET request to one SqlWebDAVEngine set to verbose tracing; because IsReusable
 * is true, the handler and its engine may serve many requests.
 */
using System.Diagnostics;
using System.Web;

// SqlWebDAVEngine handles the WebDAV-Requests
namespace SqlWebDAV
{
	public class SqlWebDAVHandler : IHttpHandler
	{
		SqlWebDAVEngine davEngine;

		public SqlWebDAVHandler()
		{
			// Create the SqlWebDAVEngine 
			davEngine = new SqlWebDAVEngine();
			davEngine.TraceLevel = System.Diagnostics.TraceLevel.Verbose;
		}

		public void ProcessRequest(HttpContext context)
		{
			davEngine.ProcessRequest(context);
		}

		public bool IsReusable
		{
			get
			{
				return true;
			}
		}
	}
}

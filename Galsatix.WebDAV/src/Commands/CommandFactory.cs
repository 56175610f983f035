/*
 * Builds the command object that will serve one request, choosing the Command subclass by matching
 * the request's HTTP method against a fixed set of WebDAV and HTTP verbs. Each call returns a new
 * instance. This matters because Command.Execute stores the context, engine and loaded resources
 * in instance fields.
 */
using System.Web;

using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV.Commands
{
	/// <summary>
	/// Factory class to create new WebDAV commands.
	/// </summary>
	internal class CommandFactory
	{
		#region public members section

		/// <summary>
		/// Returns a new WebDAV command based on the HTTP request method.
		/// </summary>
		/// <param name="edvDavEngine">Engine to be used for the command.</param>
		/// <param name="httpContext">HTTP request and response information.</param>
		public static Command CreateCommand(WebDAVEngine edvDavEngine, HttpContext httpContext)
		{
			// The engine is only checked here and is not handed to the command; the caller
			// supplies it again when calling Execute.
			AssertionUtil.AssertNotNull(edvDavEngine, "An edvDavEngine is required.");
			AssertionUtil.AssertNotNull(httpContext, "An httpContext is required.");

			if (StringUtil.IsEqual("OPTIONS", httpContext.Request.HttpMethod))
				return new OptionsCommand();
			else if (StringUtil.IsEqual("GET", httpContext.Request.HttpMethod))
				return new GetCommand();
			else if (StringUtil.IsEqual("MOVE", httpContext.Request.HttpMethod))
				return new MoveCommand();
			else if (StringUtil.IsEqual("DELETE", httpContext.Request.HttpMethod))
				return new DeleteCommand();
			else if (StringUtil.IsEqual("COPY", httpContext.Request.HttpMethod))
				return new CopyCommand();
			else if (StringUtil.IsEqual("HEAD", httpContext.Request.HttpMethod))
				return new HeadCommand();
			else if (StringUtil.IsEqual("PUT", httpContext.Request.HttpMethod))
				return new PutCommand();
			else if (StringUtil.IsEqual("LOCK", httpContext.Request.HttpMethod))
				return new LockCommand();
			else if (StringUtil.IsEqual("UNLOCK", httpContext.Request.HttpMethod))
				return new UnlockCommand();
			else if (StringUtil.IsEqual("MKCOL", httpContext.Request.HttpMethod))
				return new MkColCommand();
			else if (StringUtil.IsEqual("PROPFIND", httpContext.Request.HttpMethod))
				return new PropFindCommand();
			else if (StringUtil.IsEqual("PROPPATCH", httpContext.Request.HttpMethod))
				return new PropPatchCommand();
			
			// Any method not listed, such as POST, yields null, so the caller must handle that
			// case itself rather than call Execute.
			return null;
		}
		#endregion
	}
}

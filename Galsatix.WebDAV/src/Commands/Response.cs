/*
 * Holds the HTTP status code that a command's execution produces.
 */
namespace Galsatix.WebDAV.Commands
{
	internal class Response
	{
		private int httpStatusCode;
		
		public Response(int httpStatusCode)
		{
			this.httpStatusCode = httpStatusCode;
		}
		
		public int HttpStatusCode
		{
			get { return httpStatusCode; }
		}
	}
}

/*
 * Answers an options request by listing the supported methods in the Allow header.
 */
namespace Galsatix.WebDAV.Commands
{
	internal class OptionsCommand : Command
	{
        public override Response ExecuteCommand()
        {
			HttpResponse.AddHeader("Allow", "OPTIONS, GET, HEAD, DELETE, TRACE, PROPFIND, PROPPATCH, COPY, MOVE, PUT, LOCK, UNLOCK");
            return new Response((int)ResponseType.OK);
        }
	}
}

using System;
using System.Text.RegularExpressions;
using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV.Commands
{
	internal class UnlockCommand : Command
	{
        public override Response ExecuteCommand()
        {
			string token = null;
			// The header must look like "<opaquelocktoken:abc>", giving the token "abc". A missing
			// or malformed header gives 400 even when the resource does not exist.
			string lockTokenHeader = HttpRequest.Headers["lock-token"];
			if (!StringUtil.IsNullOrEmpty(lockTokenHeader))
			{
				Match match = Regex.Match(lockTokenHeader, "<opaquelocktoken:(?<token>[^>]+)>", RegexOptions.Multiline);
				if (match.Success) token = match.Groups["token"].Value;
			}
			// lock token must be set
			if (token == null) return new Response((int)ResponseType.BadRequest);

			// resource must exist
			if (this.Resource == null) return new Response((int)ResponseType.NotFound);

			// resource must be locked
			bool locked = false;
			ResourceLock[] resLocks = GetLocks(this.Resource, false);
			// Tokens compare exactly and case-sensitively, and only the first matching lock is
			// deleted.
			foreach (ResourceLock resLock in resLocks)
			{
				// found it, unlock it
				if (token.Equals(resLock.Token))
				{
					WebDAVEngine.DeleteLock(resLock);
					locked = true;
					break;
				}
			}

			// resource is not locked by given lock token
			if (!locked) return new Response((int)ResponseType.PreconditionFailed);
            
            return new Response((int)ResponseType.NoContent);
        }
	}
}

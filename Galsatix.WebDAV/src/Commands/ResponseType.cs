namespace Galsatix.WebDAV.Commands
{
	/// <summary>
	/// The HTTP status codes that the WebDAV commands respond with.
	/// </summary>
	internal enum ResponseType : int
	{
		/// <summary>
		/// Values are cast to int and sent unchanged as the HTTP status.
		/// </summary>
		OK = 200,
		Created = 201,
		NoContent = 204,
		MultiStatus = 207,
		BadRequest = 400,
		Forbidden = 403,
		NotFound = 404,
		Conflict = 409,
		PreconditionFailed = 412,
		Locked = 423,
		FailedDependency = 424,
	}
}

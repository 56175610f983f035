/*
 * Maps a numeric HTTP status code to its "code reason" text, such as "207 Multi-Status". This text
 * fills the status elements of multistatus responses: PropFindCommand prefixes "HTTP/1.1 ", while
 * MoveCommand writes it bare. Any code without a case throws, so a new status sent through these
 * paths needs its own case here.
 */
using System;
using Galsatix.WebDAV;

namespace Galsatix.WebDAV.Common
{
	internal partial class HttpUtil
	{
		/// <summary>
		/// Besides the general HTTP codes, this covers the WebDAV additions 102, 207, 422, 423, 424
		/// and 507.
		/// </summary>
		public static string GetHttpStatusMessage(int httpStatusCode)
		{
			switch (httpStatusCode)
			{
				case 100:
				{
					return "100 Continue";
				}
				case 101:
				{
					return "101 Switching Protocols";
				}
				case 102:
				{
					return "102 Processing";
				}
				case 200:
				{
					return "200 OK";
				}
				case 201:
				{
					return "201 Created";
				}
				case 202:
				{
					return "202 Accepted";
				}
				case 203:
				{
					return "203 Non-Authoritative Information";
				}
				case 204:
				{
					return "204 No Content";
				}
				case 205:
				{
					return "205 Reset Content";
				}
				case 206:
				{
					return "206 Partial Content";
				}
				// The status that PropFindCommand and MoveCommand return when they write a
				// multistatus body.
				case 207:
				{
					return "207 Multi-Status";
				}
				case 300:
				{
					return "300 Multiple Choices";
				}
				case 301:
				{
					return "301 Moved Permanently";
				}
				case 302:
				{
					return "302 Found";
				}
				case 303:
				{
					return "303 See Other";
				}
				case 304:
				{
					return "304 Not Modified";
				}
				case 305:
				{
					return "305 Use Proxy";
				}
				case 307:
				{
					return "307 Temporary Redirect";
				}
				case 400:
				{
					return "400 Bad Request";
				}
				case 401:
				{
					return "401 Unauthorized";
				}
				case 402:
				{
					return "402 Payment Required";
				}
				case 403:
				{
					return "403 Forbidden";
				}
				case 404:
				{
					return "404 Not Found";
				}
				case 405:
				{
					return "405 Method Not Allowed";
				}
				case 406:
				{
					return "406 Not Acceptable";
				}
				case 407:
				{
					return "407 Proxy Authentication Required";
				}
				case 408:
				{
					return "408 Request Timeout";
				}
				case 409:
				{
					return "409 Conflict";
				}
				case 410:
				{
					return "410 Gone";
				}
				case 411:
				{
					return "411 Length Required";
				}
				case 412:
				{
					return "412 Precondition Failed";
				}
				case 413:
				{
					return "413 Request Entity Too Large";
				}
				case 414:
				{
					return "414 Request-URI Too Long";
				}
				case 415:
				{
					return "415 Unsupported Media Type";
				}
				case 416:
				{
					return "416 Requested Range Not Satisfiable";
				}
				case 417:
				{
					return "417 Expectation Failed";
				}
				case 422:
				{
					return "422 Unprocessable Entity";
				}
				// The text written for each locked member when MoveCommand reports why it could
				// not move a folder.
				case 423:
				{
					return "423 Locked";
				}
				case 424:
				{
					return "424 Failed Dependency";
				}
				case 500:
				{
					return "500 Internal Server Error";
				}
				case 501:
				{
					return "501 Not Implemented";
				}
				case 502:
				{
					return "502 Bad Gateway";
				}
				case 503:
				{
					return "503 Service Unavailable";
				}
				case 504:
				{
					return "504 Gateway Timeout";
				}
				case 505:
				{
					return "505 HTTP Version Not Supported";
				}
				case 507:
				{
					return "507 Insufficient Storage";
				}
				// Codes with no case, such as 306, 418 or 600, throw a plain Exception rather than
				// getting a generic text.
				default:
				{
					throw new Exception("Unknown http status code: " + httpStatusCode);
				}
			}
		}
	}
}

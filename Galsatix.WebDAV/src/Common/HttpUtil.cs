/*
 * Holds shared HTTP lookup data and helpers: a table from status codes to reason phrases, a table
 * from file extensions to MIME types, a helper that looks up a MIME type from a resource name, and
 * a helper that appends path segments to a URL. The static constructor fills both tables once,
 * before any member is first used. GetMimeType reads the extension after the last dot, lowercases
 * it and looks it up in the same table that MimeTypes exposes. AppendPathToUrl URL-encodes each
 * non-blank segment and makes sure exactly one slash is added between segments.
 */
using System;
using System.Collections;
using System.Web;

namespace Galsatix.WebDAV.Common
{
	/// <summary>
	/// This class provides http util logic.
	/// </summary>
	internal partial class HttpUtil
	{
		#region http status codes
		/// <summary>
		/// These codes are the keys of statusMessages. A code declared here has no reason phrase
		/// unless the static constructor also adds it.
		/// </summary>
		public const int HTTP_STATUS_CODE_CONTINUE = 100;
		public const int HTTP_STATUS_CODE_PROCESSING = 102;
		public const int HTTP_STATUS_CODE_OK = 200;
		public const int HTTP_STATUS_CODE_CREATED = 201;
		public const int HTTP_STATUS_CODE_NOCONTENT = 204;
		public const int HTTP_STATUS_CODE_MULTISTATUS = 207;
		public const int HTTP_STATUS_CODE_BADREQUEST = 400;
		public const int HTTP_STATUS_CODE_FORBIDDEN = 403;
		public const int HTTP_STATUS_CODE_NOTFOUND = 404;
		public const int HTTP_STATUS_CODE_NOTALLOWED = 405;
		public const int HTTP_STATUS_CODE_CONFLICT = 409;
		public const int HTTP_STATUS_CODE_PRECONDITIONFAILED = 412;
		public const int HTTP_STATUS_CODE_UNSUPPORTEDMEDIATYPE = 415;
		public const int HTTP_STATUS_CODE_LOCKED = 423;
		public const int HTTP_STATUS_CODE_FAILEDDEPENDENCY = 424;
		public const int HTTP_STATUS_CODE_SERVERERROR = 500;
		#endregion
		/// <summary>
		/// Keys are lowercase extensions without the dot, and values are content-type strings.
		/// GetMimeType lowercases before the lookup, so an entry with an uppercase key would never
		/// match.
		/// </summary>
		private static Hashtable mimeTypes = new Hashtable();
		/// <summary>
		/// Hashtable with HTTP_STATUS_CODE => status message
		/// </summary>
		private static Hashtable statusMessages = new Hashtable();

		/// <summary>
		/// Static field initializers run before this body, so both tables already exist when the
		/// first Add runs. Hashtable.Add throws on a duplicate key, so each status code and each
		/// extension may be added only once. Otherwise the type fails to initialize and no member
		/// of it can be used.
		/// </summary>
		static HttpUtil()
		{
			// setup http statuses
			statusMessages.Add(HTTP_STATUS_CODE_CONTINUE, "Continue");
			statusMessages.Add(HTTP_STATUS_CODE_PROCESSING, "Processing");
			statusMessages.Add(HTTP_STATUS_CODE_OK, "Ok");
			statusMessages.Add(HTTP_STATUS_CODE_CREATED, "Created");
			statusMessages.Add(HTTP_STATUS_CODE_NOCONTENT, "No Content");
			statusMessages.Add(HTTP_STATUS_CODE_MULTISTATUS, "Multi-Status");
			statusMessages.Add(HTTP_STATUS_CODE_BADREQUEST, "Bad Request");
			statusMessages.Add(HTTP_STATUS_CODE_FORBIDDEN, "Forbidden");
			statusMessages.Add(HTTP_STATUS_CODE_NOTFOUND, "Not Found");
			statusMessages.Add(HTTP_STATUS_CODE_NOTALLOWED, "Method Not Allowed");
			statusMessages.Add(HTTP_STATUS_CODE_CONFLICT, "Conflict");
			statusMessages.Add(HTTP_STATUS_CODE_PRECONDITIONFAILED, "Precondition Failed");
			statusMessages.Add(HTTP_STATUS_CODE_UNSUPPORTEDMEDIATYPE, "Unsupported Media Type");
			statusMessages.Add(HTTP_STATUS_CODE_LOCKED, "Locked");
			statusMessages.Add(HTTP_STATUS_CODE_FAILEDDEPENDENCY, "Failed Dependency");
			statusMessages.Add(HTTP_STATUS_CODE_SERVERERROR, 
				"Internal Server Error");

			// setup mime types
			MimeTypes.Add("ez", "application/andrew-inset");
			// Each extension maps to exactly one type. Several extensions sharing a type (htm and
			// html, for example) need one entry each.
			MimeTypes.Add("hqx", "application/mac-binhex40");
			MimeTypes.Add("cpt", "application/mac-compactpro");
			MimeTypes.Add("doc", "application/msword");
			MimeTypes.Add("docx", "application/msword");
			// These entries give the same value that GetMimeType returns for unknown extensions.
			// Removing them would not change its results, but it would change what callers reading
			// MimeTypes see.
			MimeTypes.Add("bin", "application/octet-stream");
			MimeTypes.Add("dms", "application/octet-stream");
			MimeTypes.Add("lha", "application/octet-stream");
			MimeTypes.Add("lzh", "application/octet-stream");
			MimeTypes.Add("exe", "application/octet-stream");
            MimeTypes.Add("rar", "application/x-rar-compressed");
			MimeTypes.Add("class", "application/octet-stream");
			MimeTypes.Add("so", "application/octet-stream");
			MimeTypes.Add("dll", "application/octet-stream");
			MimeTypes.Add("oda", "application/oda");
			MimeTypes.Add("pdf", "application/pdf");
			MimeTypes.Add("ai", "application/postscript");
			MimeTypes.Add("eps", "application/postscript");
			MimeTypes.Add("ps", "application/postscript");
			MimeTypes.Add("smi", "application/smil");
			MimeTypes.Add("smil", "application/smil");
			MimeTypes.Add("mif", "application/vnd.mif");
			MimeTypes.Add("xls", "application/vnd.ms-excel");
			MimeTypes.Add("ppt", "application/vnd.ms-powerpoint");
			MimeTypes.Add("wbxml", "application/vnd.wap.wbxml");
			MimeTypes.Add("wmlc", "application/vnd.wap.wmlc");
			MimeTypes.Add("wmlsc", "application/vnd.wap.wmlscriptc");
			MimeTypes.Add("bcpio", "application/x-bcpio");
			MimeTypes.Add("vcd", "application/x-cdlink");
			MimeTypes.Add("pgn", "application/x-chess-pgn");
			MimeTypes.Add("cpio", "application/x-cpio");
			MimeTypes.Add("csh", "application/x-csh");
			MimeTypes.Add("dcr", "application/x-director");
			MimeTypes.Add("dir", "application/x-director");
			MimeTypes.Add("dxr", "application/x-director");
			MimeTypes.Add("dvi", "application/x-dvi");
			MimeTypes.Add("spl", "application/x-futuresplash");
			MimeTypes.Add("gtar", "application/x-gtar");
			MimeTypes.Add("hdf", "application/x-hdf");
			MimeTypes.Add("js", "application/x-javascript");
			MimeTypes.Add("skp", "application/x-koan");
			MimeTypes.Add("skd", "application/x-koan");
			MimeTypes.Add("skt", "application/x-koan");
			MimeTypes.Add("skm", "application/x-koan");
			MimeTypes.Add("latex", "application/x-latex");
			MimeTypes.Add("nc", "application/x-netcdf");
			MimeTypes.Add("cdf", "application/x-netcdf");
			MimeTypes.Add("sh", "application/x-sh");
			MimeTypes.Add("shar", "application/x-shar");
			MimeTypes.Add("swf", "application/x-shockwave-flash");
			MimeTypes.Add("sit", "application/x-stuffit");
			MimeTypes.Add("sv4cpio", "application/x-sv4cpio");
			MimeTypes.Add("sv4crc", "application/x-sv4crc");
			MimeTypes.Add("tar", "application/x-tar");
			MimeTypes.Add("tcl", "application/x-tcl");
			MimeTypes.Add("tex", "application/x-tex");
			MimeTypes.Add("texinfo", "application/x-texinfo");
			MimeTypes.Add("texi", "application/x-texinfo");
			MimeTypes.Add("t", "application/x-troff");
			MimeTypes.Add("tr", "application/x-troff");
			MimeTypes.Add("roff", "application/x-troff");
			MimeTypes.Add("man", "application/x-troff-man");
			MimeTypes.Add("me", "application/x-troff-me");
			MimeTypes.Add("ms", "application/x-troff-ms");
			MimeTypes.Add("ustar", "application/x-ustar");
			MimeTypes.Add("src", "application/x-wais-source");
			MimeTypes.Add("xhtml", "application/xhtml+xml");
			MimeTypes.Add("xht", "application/xhtml+xml");
			MimeTypes.Add("zip", "application/zip");
			MimeTypes.Add("au", "audio/basic");
			MimeTypes.Add("snd", "audio/basic");
			MimeTypes.Add("mid", "audio/midi");
			MimeTypes.Add("midi", "audio/midi");
			MimeTypes.Add("kar", "audio/midi");
			MimeTypes.Add("mpga", "audio/mpeg");
			MimeTypes.Add("mp2", "audio/mpeg");
			MimeTypes.Add("mp3", "audio/mpeg");
			MimeTypes.Add("aif", "audio/x-aiff");
			MimeTypes.Add("aiff", "audio/x-aiff");
			MimeTypes.Add("aifc", "audio/x-aiff");
			MimeTypes.Add("m3u", "audio/x-mpegurl");
			MimeTypes.Add("ram", "audio/x-pn-realaudio");
			MimeTypes.Add("rm", "audio/x-pn-realaudio");
			MimeTypes.Add("rpm", "audio/x-pn-realaudio-plugin");
			MimeTypes.Add("ra", "audio/x-realaudio");
			MimeTypes.Add("wav", "audio/x-wav");
			MimeTypes.Add("pdb", "chemical/x-pdb");
			MimeTypes.Add("xyz", "chemical/x-xyz");
			MimeTypes.Add("bmp", "image/bmp");
			MimeTypes.Add("gif", "image/gif");
			MimeTypes.Add("ief", "image/ief");
			MimeTypes.Add("jpeg", "image/jpeg");
			MimeTypes.Add("jpg", "image/jpeg");
			MimeTypes.Add("jpe", "image/jpeg");
			MimeTypes.Add("png", "image/png");
			MimeTypes.Add("tiff", "image/tiff");
			MimeTypes.Add("tif", "image/tiff");
			MimeTypes.Add("djvu", "image/vnd.djvu");
			MimeTypes.Add("djv", "image/vnd.djvu");
			MimeTypes.Add("wbmp", "image/vnd.wap.wbmp");
			MimeTypes.Add("ras", "image/x-cmu-raster");
			MimeTypes.Add("pnm", "image/x-portable-anymap");
			MimeTypes.Add("pbm", "image/x-portable-bitmap");
			MimeTypes.Add("pgm", "image/x-portable-graymap");
			MimeTypes.Add("ppm", "image/x-portable-pixmap");
			MimeTypes.Add("rgb", "image/x-rgb");
			MimeTypes.Add("xbm", "image/x-xbitmap");
			MimeTypes.Add("xpm", "image/x-xpixmap");
			MimeTypes.Add("xwd", "image/x-xwindowdump");
			MimeTypes.Add("igs", "model/iges");
			MimeTypes.Add("iges", "model/iges");
			MimeTypes.Add("msh", "model/mesh");
			MimeTypes.Add("mesh", "model/mesh");
			MimeTypes.Add("silo", "model/mesh");
			MimeTypes.Add("wrl", "model/vrml");
			MimeTypes.Add("vrml", "model/vrml");
			MimeTypes.Add("css", "text/css");
			MimeTypes.Add("html", "text/html");
			MimeTypes.Add("htm", "text/html");
			MimeTypes.Add("asc", "text/plain");
			MimeTypes.Add("txt", "text/plain");
			MimeTypes.Add("rtx", "text/richtext");
			MimeTypes.Add("rtf", "text/rtf");
			MimeTypes.Add("sgml", "text/sgml");
			MimeTypes.Add("sgm", "text/sgml");
			MimeTypes.Add("tsv", "text/tab-separated-values");
			MimeTypes.Add("wml", "text/vnd.wap.wml");
			MimeTypes.Add("wmls", "text/vnd.wap.wmlscript");
			MimeTypes.Add("etx", "text/x-setext");
			MimeTypes.Add("xsl", "text/xml");
			MimeTypes.Add("xml", "text/xml");
			MimeTypes.Add("mpeg", "video/mpeg");
			MimeTypes.Add("mpg", "video/mpeg");
			MimeTypes.Add("mpe", "video/mpeg");
			MimeTypes.Add("qt", "video/quicktime");
			MimeTypes.Add("mov", "video/quicktime");
			MimeTypes.Add("mxu", "video/vnd.mpegurl");
			MimeTypes.Add("avi", "video/x-msvideo");
			MimeTypes.Add("movie", "video/x-sgi-movie");
			MimeTypes.Add("ice", "x-conference/x-cooltalk");
		}

		/// <summary>
		/// Appends the specified path to the url (separated by '/') and returns the new path.
		/// </summary>
		/// <param name="url">The uri</param>
		/// <param name="path">The path to append</param>
		/// <returns>The new uri</returns>
		public static string AppendPathToUrl(string url, string[] path)
		{
			// A url is required, but a null or empty path is not: in that case the url is returned
			// unchanged.
			AssertionUtil.AssertNotNull(url, "A uri is required.");
			if (path != null && path.Length > 0)
			{
				foreach (string step in path)
				{
					// Null or whitespace-only steps are skipped, so blank entries never add an
					// empty segment. A step that passes is encoded as given, without trimming.
					if (step != null && step.Trim().Length > 0)
					{
						url += url.EndsWith("/") ? "" : "/";
                        url += HttpUtility.UrlPathEncode(step);
					}
				}
			}
			return url;
		}

		/// <summary>
		/// Simple get method to access the mime-types hashmap.
		/// </summary>
		/// <returns></returns>
		public static Hashtable MimeTypes
		{
			// Returns the live shared table, not a copy. Entries added or removed through it
			// change the result of every later GetMimeType call.
			get
			{
				return mimeTypes;
			}
		}

		/// <summary>
		/// This method determines the mimetype for the specified resource.
		/// </summary>
		/// <param name="resource">The resource (with extension)</param>
		/// <returns>The resource's mimetype or "application/octet-stream" if it can't be determined.</returns>
		public static string GetMimeType(string resource)
		{
			// This value is also what FileResource.ContentType falls back to for a blank value.
			const string defaultMimeType = "application/octet-stream";
			string mimetype = defaultMimeType;
			// A null resource gets index -1, which skips the lookup and returns the default
			// without dereferencing null.
			int endIndex = resource == null ? -1 : resource.LastIndexOf(".");
			// The index must be above 0 and below the last position. So ".htaccess" (dot at index
			// 0) and "file." (dot at the end) both get the default. For "Report.PDF" the dot is at
			// 6, giving the extension "pdf" and the result "application/pdf". "archive.tar.gz"
			// yields "gz", which is not in the table, so it gets the default.
			if (endIndex > 0 && endIndex < resource.Length - 1)
			{
				string extension = resource.Substring(endIndex + 1).ToLower();
				mimetype = mimeTypes.ContainsKey(extension) ? (string) mimeTypes[extension] : defaultMimeType;
			}
			return mimetype;
		}
	}
}

/*
 * Abstract base for a WebDAV server: subclasses supply the storage of resources and locks, and
 * ProcessRequest handles each HTTP request from start to finish. On the first request it reads the
 * licence file from the application root, decodes it, checks that it covers this engine's version
 * and caches it in the licence field. Every request then checks expiry, logs the request, has
 * CommandFactory pick a Command that runs against this engine, and sets the WebDAV headers and the
 * status. Any exception on that path is logged with its chain of inner exceptions and turned into
 * a 500. Trace writes timestamped entries to a log file in the application root when the message
 * level falls within the TraceLevel threshold.
 */
using System;
using System.Diagnostics;
using Galsatix.WebDAV.Common;
using Galsatix.WebDAV.Commands;
using System.Web;
using System.Text;
using System.IO;

namespace Galsatix.WebDAV
{

    #region WebDAVEngine

    /// <summary>
    /// Provides the base abstract class for WebDAV Engine implementations.
    /// </summary>
    public abstract class WebDAVEngine
    {

        #region constants

        private const int  MAJOR_VERSION    = 1;
        private const int  MINOR_VERSION    = 1;
        private const int  BUILD_VERSION    = 2;
        private const string TRACE_FILENAME     = "galsatix-log.txt";
        private const string LICENCE_FILENAME   = "galsatix-license.xml";

        #endregion

        #region fields

        /// <summary>
        /// Null until a request passes the licence check. Once it is set, decoding and the version
        /// comparison are skipped, and only the expiry test runs on each request.
        /// </summary>
        private Licence licence;

        #endregion

        #region query methods

        /// <summary>
        /// Gets the named resource for the given resourcePath.
        /// </summary>
        public abstract Resource GetResource(string[] resourcePath);

        #endregion

        #region command methods

        /// <summary>
        /// Stores the supplied resource state.
        /// </summary>
        public abstract void UpdateResource(Resource resource);

        /// <summary>
        /// Deletes the supplied resource.
        /// </summary>
        public abstract void DeleteResource(Resource resource);

        /// <summary>
        /// Gets the locks for the given resource.
        /// </summary>
        public abstract ResourceLock[] GetLocks(string[] resourcePath);

        /// <summary>
        /// Stores the supplied resourceLock state.
        /// </summary>
        public abstract void UpdateLock(ResourceLock resourceLock);

        /// <summary>
        /// Deletes the supplied resourceLock
        /// </summary>
        public abstract void DeleteLock(ResourceLock resourceLock);

        #endregion

        #region methods

        #region engine methods

        /// <summary>
        /// Services a WebDAV Http request.
        /// </summary>
        public virtual void ProcessRequest(HttpContext httpContext)
        {

            AssertionUtil.AssertNotNull(httpContext, "An httpContext is required.");

            HttpRequest request = httpContext.Request;
            HttpResponse response = httpContext.Response;

            try
            {
                int engineVersion;
                int licenceVersion;

                // Reached on the first request, and again after any request whose licence check
                // threw, because the field is only assigned at the end of this block.
                if(this.licence == null)
                {
                    Trace(TraceLevel.Info, "WebDAVEngine Starting...");

                    Trace(TraceLevel.Verbose, "WebDAVEngine performing licence check. Licence=[" + this.GetLicence() + "].");
                    Licence decodedLicence = LicenceUtil.DecodeLicence(this.GetLicence());

                    // A null decode ends in the catch below, so the client gets a 500.
                    if(decodedLicence == null)
                    {
                        throw new Exception("The licence is invalid.");
                    }

                    this.Trace(TraceLevel.Info, string.Format("Licenced to '{0}'.", new string[]{decodedLicence.issuedTo}));

                    //*** Version Compare ***
                     engineVersion =  MAJOR_VERSION * 1000000
                                    + MINOR_VERSION * 1000
                                    + BUILD_VERSION;

                    // Each version part packs into its own thousand-range, and a zero or negative
                    // part in the licence counts as 999, an open limit. For example, the engine is
                    // 1*1000000 + 1*1000 + 2 = 1001002. A licence of major 1 with no minor or
                    // build gives 1000000 + 999000 + 999 = 1999999 and passes, while a 1.1.1
                    // licence gives 1001001 and is refused.
                    licenceVersion = (decodedLicence.major > 0 ? decodedLicence.major : 999) * 1000000 + (decodedLicence.minor > 0 ? decodedLicence.minor : 999) * 1000 + (decodedLicence.build > 0? decodedLicence.build : 999);


                    if(engineVersion > licenceVersion)
                    {
                        throw new Exception("The licence is invalid for this version.");
                    }

                    this.licence = decodedLicence;
                }

                //*** Time Compare ***
                // The licence is time limited to its created date plus its expiry in days.
                if(this.licence.expires > 0)
                {
                    // created is read as a tick count, and expires adds whole days to it. An
                    // expires of zero or less skips this block, so the licence has no time limit.
                    DateTime createdDate = new DateTime(licence.created);
                    DateTime licenceDate = createdDate.AddDays(licence.expires);

                    if(licenceDate.CompareTo(System.DateTime.Now) < 0)
                    {
                        throw new Exception("The licence has expired.");
                    }
                }

                // Log the request.
                StringBuilder logInfo = new StringBuilder();

                logInfo.Append(string.Format("Http Request : method=[{0}] remoteip=[{1}] requesturi=[{2}] headers=", new string[]{request.HttpMethod, request.UserHostAddress, request.Url.ToString()}));

                for(int i = 0; i < request.Headers.Keys.Count; i++)
                {
                    string key = request.Headers.Keys[i];
                    // Header names are compared ignoring case, and Authorization and Cookie values
                    // are logged as *** so their contents never reach the trace file.
                    string headerValue = (string.Compare(key, "Authorization", true) == 0 || string.Compare(key, "Cookie", true) == 0) ? "***" : request.Headers[key];
                    logInfo.Append(string.Format((i > 0 ? "," : "") + "[{0}]=[{1}]", new string[]{key, headerValue}));
                }

                Trace(TraceLevel.Verbose, logInfo.ToString());

                // The factory chooses the command from this engine and the request, and the
                // returned Response supplies the status code applied below.
                Command command = CommandFactory.CreateCommand(this, httpContext);
                Response webdavResponse = command.Execute(httpContext, this);

                // DAV: 1,2 advertises WebDAV compliance classes 1 and 2; class 2 is lock support,
                // which matches the lock methods this engine requires.
                response.AddHeader("DAV", "1,2");
                response.AddHeader("MS-AUTHOR-VIA", "DAV");
                response.AddHeader("Accept-Ranges", "bytes");
                response.Status = HttpUtil.GetHttpStatusMessage(webdavResponse.HttpStatusCode);

                // Log the Response
                StringBuilder logResponse = new StringBuilder();

                logResponse.Append(string.Format("Http Response : method=[{0}] status=[{1}].", new string[]{request.HttpMethod, response.Status}));

                Trace(TraceLevel.Verbose, logResponse.ToString());
            }
            catch(Exception ex)
            {
                // Log the error
                StringBuilder logError = new StringBuilder();

                // Walks the InnerException chain so that each nested exception adds its own
                // message and stack trace to a single log entry.
                while(ex != null)
                {
                    logError.Append(string.Format("Exception: message=[{0}] stack=[{1}].", new string[]{ex.Message, ex.StackTrace}));
                    ex = ex.InnerException;
                }

                Trace(TraceLevel.Error, logError.ToString());

                // Return a 500 error
                HttpContext.Current.Response.Status = HttpUtil.GetHttpStatusMessage(500);
                // Ends the response after the 500 status is set through HttpContext.Current rather
                // than the local response variable.
                HttpContext.Current.Response.End();
            }
        }

        /// <summary>
        /// Evaluates whether the underlying implementation has permissions to allow the supplied resourceAccess on the resource at resourcePath.
        /// </summary>
        public virtual bool HasResourceAccess(HttpContext httpContext, Resource resource, ResourceAccess resourceAccess)
        {
            // The default grants every kind of access; subclasses override this to restrict access
            // per resource and per ResourceAccess value.
            return true;
        }

        #endregion

        #region common methods

        /// <summary>
        /// Gets the licence token for this webdav engine.
        /// </summary>
        public virtual string GetLicence()
        {
            Trace(TraceLevel.Verbose, "Attempting to locate licence file path=[" + HttpContext.Current.Request.PhysicalApplicationPath + "galsatix-license.xml"+"].");

            // The licence is expected beside the application, at PhysicalApplicationPath plus the
            // fixed file name. A missing file yields null, which ProcessRequest passes straight to
            // LicenceUtil.DecodeLicence.
            FileInfo fi = new FileInfo(HttpContext.Current.Request.PhysicalApplicationPath + LICENCE_FILENAME);

            if(fi.Exists)
            {
                FileStream fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read);
                // Disposing the StreamReader also closes the FileStream it wraps.
                using(StreamReader sr = new StreamReader(fs))
                {
                    return sr.ReadToEnd();
                }
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region log methods

        /// <summary>
        /// The call-back method containing code to evaluate whether trace should be logged or not.
        /// </summary>
        public virtual void Trace(TraceLevel traceLevel, string message)
        {
            // The message is checked before the level test, so an empty message throws even when
            // tracing is off.
            AssertionUtil.AssertNotNullOrEmpty(message, "A message is required.");

            if(TraceLevel == TraceLevel.Off)
            {
                return;
            }

            // TraceLevel orders Off < Error < Warning < Info < Verbose, so an entry is written
            // when its level is at or below the threshold. With the default Info, Error and Info
            // messages are written, but Verbose ones such as the request and response dumps are
            // skipped.
            if(TraceLevel >= traceLevel)
            {
                StringWriter sw = new StringWriter();
                // Each entry holds the local time, the upper-cased level name and the message,
                // separated by " - ".
                sw.Write(DateTime.Now.ToString() + " - " + Enum.GetName(typeof(TraceLevel), traceLevel).ToUpper() + " - ");
                sw.Write(message);

                IOUtil.WriteTextEntry(System.Web.HttpContext.Current.Request.PhysicalApplicationPath + TRACE_FILENAME, sw.ToString());
            }
        }

        #endregion

        #endregion

        #region properties

        /// <summary>
        /// Protected, so only subclasses can create an engine.
        /// </summary>
        protected WebDAVEngine()
        {
        }

        public TraceLevel TraceLevel
        {
            get
            {
                return this.traceLevel;
            }

            set
            {
                this.traceLevel = value;
            }
        }

        /// <summary>
        /// The threshold defaults to Info.
        /// </summary>
        private TraceLevel traceLevel = TraceLevel.Info;

        #endregion

    }
	#endregion

    /// <summary>
    /// The kinds of access that may be requested on a resource.
    /// </summary>
    public enum ResourceAccess : int
    {
        /// <summary>
        /// Values a caller passes to HasResourceAccess to name the operation being checked.
        /// </summary>
        Create = 0,
        View = 1,
        Update = 2,
        Delete = 3,
    }
}

using System.Xml;
using System.IO;

namespace Galsatix.WebDAV.Common
{
    /// <summary>
    /// A licence contains information about the licence owner and the expiry date.
    /// </summary>
    internal class Licence
    {
        public string issuedTo;
        public int expires;
        public long created;
        public int major;
        public int minor;
        public int build;

        /// <summary>
        /// Creates an xml string from this licence excluding the xml element "mwdlicence"
        /// </summary>
        public string ToXml()
        {
            StringWriter output = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(output);
            // These elements are written with no enclosing root, so the result is a run of sibling
            // elements and the caller must wrap it in its own element before it can be parsed as
            // one document.
            writer.WriteElementString("issuedto", issuedTo);
            writer.WriteElementString("expires", expires.ToString());
            writer.WriteElementString("created", created.ToString());
            writer.WriteElementString("major", major.ToString());
            writer.WriteElementString("minor", minor.ToString());
            writer.WriteElementString("build", build.ToString());
            
            return output.ToString();
        }
    }
}

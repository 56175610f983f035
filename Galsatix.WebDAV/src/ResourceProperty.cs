using System;
using Galsatix.WebDAV.Common;

namespace Galsatix.WebDAV
{
    /// <summary>
    /// Provides the base class for Resource properties.
    /// </summary>
    [Serializable()]
    public class ResourceProperty
    {

        #region constructors

        /// <summary>
        /// Initializes a new instance of the ResourceProperty class with the given name and no value.
        /// </summary>
        public ResourceProperty(string name, string ns) : this(name, ns, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ResourceProperty class with the given name and value.
        /// </summary>
        public ResourceProperty(string name, string ns, string value) : this(name, ns, value, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ResourceProperty class with the given name, value and properties.
        /// </summary>
        public ResourceProperty(string name, string ns, string value, params ResourceProperty[] properties)
        {
            // Each value goes through its setter and that setter's check. An empty name or a null
            // namespace throws ArgumentException here, and a null properties array becomes an
            // empty one.
            this.Name = name;
            this.Value = value;
            this.Namespace = ns;
            this.Properties = properties;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the name for this ResourceProperty. A name is required.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                // Null and empty names are both refused, unlike Namespace, which accepts an empty
                // string.
                if(StringUtil.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("A Name is required.");
                }

                this.name = value;
            }
        }

        /// <summary>
        /// Gets or sets the value for this ResourceProperty.
        /// </summary>
        public string Value
        {
            get
            {
                return this.value;
            }

            set
            {
                this.value = value;
            }
        }

        /// <summary>
        /// Gets or sets the namse space uri for this ResourceProperty. A Namespace is required.
        /// </summary>
        public string Namespace
        {
            get
            {
                return this.nsUri;
            }

            set
            {
                // Only null is refused; an empty namespace is allowed.
                if(value == null)
                {
                    throw new ArgumentException("A Namespace is required.");
                }

                this.nsUri = value;
            }
        }

        /// <summary>
        /// Gets or sets the child properties for this ResourceProperty.
        /// </summary>
        public ResourceProperty[] Properties
        {
            get
            {
                return this.properties;
            }

            set
            {
                // Properties is never null after this, so callers can loop over it without a
                // check.
                this.properties = value != null ? value : new ResourceProperty[0];
            }
        }

        #endregion

        #region fields

        /// <summary>
        /// These fields are what serialization stores. Deserializing does not go through the
        /// setters, so their checks do not apply there.
        /// </summary>
        private string name;
        private string value;
        private string nsUri;
        private ResourceProperty[] properties;

        #endregion

    }
}

using System;
using System.Xml;
using System.Collections;

namespace Galsatix.WebDAV.Common
{
	/// <summary>
	/// Provides a few utility methods regarding XML documents.
	/// </summary>
	internal class XmlUtil
	{

		#region Queries

		/// <summary>
		/// Convenience method to create an xml document.
		/// This method adds no pi-instruction.
		/// </summary>
		/// <returns>An xml document without a pi-instruction.</returns>
		public static XmlDocument CreateDocument()
		{
			return CreateDocument(false);
		}

		/// <summary>
		/// Convenience method to create an xml document.
		/// This method adds a pi-instruction if requested.
		/// </summary>
		/// <param name="declaration">Yes=pi-instruction No=no pi-instruction</param>
		/// <returns>An xml document</returns>
		public static XmlDocument CreateDocument(bool declaration)
		{
			XmlDocument document = new XmlDocument();
			if (declaration)
			{
				// The declaration must be the first child, so it is added before any root element.
				document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
			}
			return document;
		}

		/// <summary>
		/// Creates an element and appends it to the given parent.
		/// </summary>
		/// <param name="parent">The parent</param>
		/// <param name="name">The new element name</param>
		/// <param name="value">The new element value</param>
		/// <returns>The new element</returns>
		public static XmlElement AddElement(XmlNode parent, string name, string value)
		{
			return AddElement(parent, name, value, null);
		}

		/// <summary>
		/// Creates an element, appends it to the given parent and adds the specified xml attributes.
		/// </summary>
		/// <param name="parent">The parent</param>
		/// <param name="name">The new element name</param>
		/// <param name="value">The new element value</param>
        /// <param name="xmlAttributes">The new attributes as string arrey '{{name,value},{name,value},...}'</param>
        /// <returns>The new element</returns>
		public static XmlElement AddElement(XmlNode parent, string name, string value, string[][] xmlAttributes)
		{
			AssertionUtil.AssertNotNull(parent, "A parent is required.");
			XmlElement e = CreateElement(parent, name, value, xmlAttributes);
			parent.AppendChild(e);
			return e;
		}

		/// <summary>
		/// Creates an element. In order for this method to work the xml document must already exists and the
		/// parent node must have an xml document reference.
		/// </summary>
		/// <param name="parent">The parent</param>
		/// <param name="name">The new element name</param>
		/// <param name="value">The new element value</param>
        /// <param name="xmlAttributes">The new attributes as string arrey '{{name,value},{name,value},...}'</param>
        /// <returns></returns>
		public static XmlElement CreateElement(XmlNode parent, string name, string value, string[][] xmlAttributes)
		{
			AssertionUtil.AssertNotNull(parent, "An xmlDocument is required.");
			AssertionUtil.Assert((parent.OwnerDocument != null || parent is XmlDocument), 
				"Unable to identify the parent XmlDocument.");
			AssertionUtil.AssertNotNullOrEmpty(name, "An element name is required.");

            // find document and create element
            XmlDocument document = parent.OwnerDocument != null ? parent.OwnerDocument : (XmlDocument) parent;
			XmlElement e = document.CreateElement(name);

			// append value
			if (!String.IsNullOrEmpty(value))
			{
				XmlText t = document.CreateTextNode(value);
				e.AppendChild(t);
			}

			// append attributes
			if (xmlAttributes != null && xmlAttributes.Length > 0)
			{
				// Each mapping must hold at least two entries, the name at index 0 and the value
				// at index 1. A shorter one throws IndexOutOfRangeException, and extra entries are
				// ignored.
				foreach (string[] mapping in xmlAttributes)
				{
					XmlAttribute a = document.CreateAttribute(mapping[0]);
					a.Value = mapping[1];
					e.Attributes.Append(a);
				}
			}

			// done
			return e;
		}

        /// <summary>
        /// Converts a string to an xml element
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static XmlElement ParseXml(string xml)
        {
            // Whitespace-only input returns null without trying to parse.
            if (StringUtil.IsNullOrEmpty(xml)) return null;
            try
            {
                XmlDocument document = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while parsing.
                document.XmlResolver = null;
                document.LoadXml(xml);
                return document.DocumentElement;
            }
            catch (Exception)
            {
                // A parse failure returns null, the same as empty input, so callers cannot tell
                // malformed XML from no XML.
                return null;
            }
        }

        /// <summary>
        /// This method returns the value of a child xml element.
        /// </summary>
        /// <param name="parent">The parent element</param>
        /// <param name="name">The child element name</param>
        /// <param name="defaultValue">The default value in case the child element is not found</param>
        /// <returns>The child element value (or default value)</returns>
        public static string GetChildElementValue(XmlElement parent, string name, string defaultValue)
        {
            AssertionUtil.AssertNotNull(parent, "A parent is required.");
            XmlElement childElement = GetChildElement(parent, name);
            if (childElement == null) return defaultValue;
            // InnerXml returns the child's markup unchanged, so "a &amp; b" stays escaped, and an
            // empty child gives "" rather than defaultValue.
            return childElement.InnerXml;
        }
        #endregion

        #region Queries

        /// <summary>
        /// Returns the first child element.
        /// </summary>
        /// <param name="parent">The parent</param>
        /// <returns>The first child element or null</returns>
        public static XmlElement GetChildElement(XmlElement parent)
		{
			AssertionUtil.AssertNotNull(parent, "A parent is required.");
			// Only direct children are searched, and text, comment and other non-element nodes are
			// skipped.
			foreach (XmlNode node in parent.ChildNodes)
			{
				if (node is XmlElement)
				{
					return (XmlElement) node;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the child element with the specified name.
		/// </summary>
		/// <param name="parent">The parent</param>
		/// <param name="name">The child name</param>
		/// <returns>The child element or null</returns>
		public static XmlElement GetChildElement(XmlElement parent, string name)
		{
			AssertionUtil.AssertNotNull(parent, "A parent is required.");
			AssertionUtil.AssertNotNullOrEmpty(name, "A name is required.");

			foreach (XmlNode node in parent.ChildNodes)
			{
				// Only LocalName is compared, so namespace and prefix are ignored. IsEqual also
				// makes the match case-insensitive and trimmed.
				if (node is XmlElement && StringUtil.IsEqual(node.LocalName, name))
				{
					return (XmlElement) node;
				}
			}
			return null;
		}

		/// <summary>
		/// Retrieves all child elements with the specified name and returns them in an array.
		/// </summary>
		/// <param name="parent">The parent</param>
		/// <param name="name">The child name</param>
		/// <returns>A list of elements</returns>
		public static XmlElement[] GetChildElements(XmlElement parent, string name)
		{
			AssertionUtil.AssertNotNull(parent, "A parent is required.");
			AssertionUtil.AssertNotNullOrEmpty(name, "A name is required.");
			// Matches keep document order. An empty array, not null, is returned when nothing
			// matches.
			ArrayList matchingChildren = new ArrayList();
			foreach (XmlNode node in parent.ChildNodes)
			{
				if (node is XmlElement && StringUtil.IsEqual(node.LocalName, name))
				{
					matchingChildren.Add((XmlElement) node);
				}
			}
			XmlElement[] matchingChildrenArray = new XmlElement[matchingChildren.Count];
			matchingChildren.CopyTo(matchingChildrenArray);
			return matchingChildrenArray;
		}

		/// <summary>
		/// Retrieves all child elements and returns them in an array.
		/// </summary>
		/// <param name="parent">The parent</param>
		/// <returns>A list of child elements</returns>
		public static XmlElement[] GetChildElements(XmlElement parent)
		{
			AssertionUtil.AssertNotNull(parent, "A parent is required.");
			ArrayList matchingChildren = new ArrayList();
			foreach (XmlNode node in parent.ChildNodes)
			{
				if (node is XmlElement)
				{
					matchingChildren.Add((XmlElement) node);
				}
			}
			XmlElement[] matchingChildrenArray = new XmlElement[matchingChildren.Count];
			matchingChildren.CopyTo(matchingChildrenArray);
			return matchingChildrenArray;
		}
		#endregion
	}
}

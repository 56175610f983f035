using System.Xml;

namespace Galsatix.WebDAV.Common
{
	internal class XmlUtil
	{
		public static XmlElement ParseXml(string xml)
		{
			AssertionUtil.AssertNotNull(xml, "An xml is required.");
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(xml);
				return doc.DocumentElement;
			}
			catch
			{
				return null;
			}
		}

		public static XmlElement GetChildElement(XmlElement element, string localName)
		{
			AssertionUtil.AssertNotNull(element, "An element is required.");
			AssertionUtil.AssertNotNullOrEmpty(localName, "A localName is required.");
			XmlNode node = element.FirstChild;
			while (node != null && (node.NodeType != XmlNodeType.Element || !StringUtil.IsEqual(node.LocalName, localName, true, true))) node = node.NextSibling;
			return (XmlElement)node;
		}

		public static XmlElement[] GetChildElements(XmlElement element)
		{
			AssertionUtil.AssertNotNull(element, "An element is required.");
			int count = 0;
			XmlNode node = element.FirstChild;
			while (node != null)
			{
				if (node.NodeType == XmlNodeType.Element) count++;
				node = node.NextSibling;
			}
			XmlElement[] childElements = new XmlElement[count];
			int index = 0;
			node = element.FirstChild;
			while (node != null)
			{
				if (node.NodeType == XmlNodeType.Element) childElements[index++] = (XmlElement)node;
				node = node.NextSibling;
			}
			return childElements;
		}
	}
}

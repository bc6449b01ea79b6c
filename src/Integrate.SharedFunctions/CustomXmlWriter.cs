/*
 * Wraps one XmlDocument, started with an XML declaration, and builds elements and attributes that
 * belong to it. Callers nest them and read the finished result from Document.
 */
using System.Xml;

namespace Integrate.SharedFunctions
{
    public class CustomXmlWriter
    {
        private XmlDocument _document;
        
        public XmlDocument Document { get { return _document; } }

        public CustomXmlWriter(string version = "1.0", string encoding = "UTF-16", string standalone = null)
        {
            _document = new XmlDocument();
            var xmlDec = _document.CreateXmlDeclaration(version, encoding, standalone);
            _document.AppendChild(xmlDec);
        }

        public XmlElement CreateElement(string elementName)
        {
            return _document.CreateElement(elementName);
        }

        public void AppendElement(XmlElement childElement, XmlNode parentNode)
        {
            parentNode.AppendChild(childElement);
        }

        /// <summary>
        /// Leaving appendTo null returns a detached element that the caller must attach. Elements
        /// may only go under nodes of this same document.
        /// </summary>
        public XmlElement CreateAndAppendElement(string elementName, string xmlText = null, XmlNode appendTo = null)
        {
            var element = _document.CreateElement(elementName);
            if (xmlText != null) element.AppendChild(_document.CreateTextNode(xmlText));
            if (appendTo != null) appendTo.AppendChild(element);

            return element;
        }

        public void AttachAttribute(string attributeName, string attributeValue, XmlNode node)
        {
            var attr = _document.CreateAttribute(attributeName);
            attr.Value = attributeValue;
            // Attributes is null for nodes that are not elements, so node should be an element.
            node.Attributes.Append(attr);
        }
    }
}

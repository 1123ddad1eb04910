using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// Base of the queries about a subject in a request. Queries are read from XML only, and written back as
    /// they were read.
    /// </summary>
    public abstract class SubjectQuery : SamlObject
    {
        private readonly XmlElement _xmlElement;
        private Subject _subject;

        protected SubjectQuery(XmlElement xmlElement)
            : base(xmlElement)
        {
            _xmlElement = xmlElement;
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement && Subject.IsValid((XmlElement)childNode))
                {
                    _subject = new Subject((XmlElement)childNode);
                    break;
                }
            }
        }

        protected static bool IsValid(XmlElement xmlElement, string localName)
        {
            return xmlElement.LocalName.Equals(localName) && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            return (XmlElement)xmlDocument.ImportNode(_xmlElement, true);
        }

        public Subject Subject
        {
            get { return _subject; }
        }
    }
}

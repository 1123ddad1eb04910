/*
 * Represents a StatusCode, whose Value attribute holds the code and which can nest one further
 * StatusCode. Reading trims Value and builds the nested code recursively from a direct StatusCode
 * child. GetXml writes Value and then recurses into the nested code, so chains of any depth
 * round-trip.
 */
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The samlp:StatusCode element: its Value and an optional nested status code.
    /// </summary>
    public class StatusCode : SamlObject
    {
        private string _code;
        private StatusCode _subStatusCode;

        public StatusCode(string code)
            : base(null)
        {
            _code = code;
        }

        public StatusCode(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a StatusCode.");
            }
            // A missing Value attribute gives an empty string here, not null.
            _code = xmlElement.GetAttribute("Value").Trim();
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                // Only direct children are checked; if there are several StatusCode children, the
                // last one is kept as the nested code.
                if (childNode is XmlElement && IsValid((XmlElement)childNode))
                {
                    _subStatusCode = new StatusCode((XmlElement)childNode);
                }
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("StatusCode") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("samlp", "StatusCode", "urn:oasis:names:tc:SAML:2.0:protocol");
            // A null code from the string constructor is passed straight to SetAttribute.
            xmlElement.SetAttribute("Value", _code);
            if (_subStatusCode != null)
            {
                xmlElement.AppendChild(_subStatusCode.GetXml(xmlDocument));
            }
            return xmlElement;
        }

        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

        public StatusCode SubStatusCode
        {
            get { return _subStatusCode; }
            set { _subStatusCode = value; }
        }
    }
}

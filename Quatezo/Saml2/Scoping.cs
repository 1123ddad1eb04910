/*
 * Models the Scoping element: an optional IdP list, a proxy count and requester IDs. Both
 * constructors start ProxyCount at -1, and GetXml writes the attribute only for values of 0 or
 * more, so any negative value means absent. Reading keeps the last IDPList child found and the
 * trimmed text of each RequesterID, in order; other children are ignored. GetXml writes
 * ProxyCount, then the IDPList, then one RequesterID element per string.
 */
using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
    /// <summary>
    /// The samlp:Scoping element of an AuthnRequest: how many proxies may pass the request on, the
    /// identity providers the requester trusts and the requesters on whose behalf it asks.
    /// ProxyCount uses -1 to mean not set.
    /// </summary>
    public class Scoping : SamlObject {
        private IdpList _idpList;
        private int _proxyCount;
        private readonly IList<string> _requesterIds = new List<string>();

        public Scoping() : base(null) {
            _proxyCount = -1;
        }

        public Scoping(XmlElement xmlElement) : base(xmlElement) {
            // This is set before anything else, so a Scoping read without a ProxyCount attribute
            // keeps the not-set marker.
            _proxyCount = -1;
            if (!IsValid(xmlElement)) {
                throw new SamlException("The XML is not a Scoping.");
            }
            // The value is trimmed before parsing, so ProxyCount=" 3 " is stored as 3. A value
            // such as "two" fails TryParse and throws, so no object is returned.
            if (xmlElement.HasAttribute("ProxyCount")
                && !int.TryParse(xmlElement.GetAttribute("ProxyCount").Trim(), out _proxyCount)) {
                throw new SamlException(SamlExceptionStatus.FailedToConvertIndexToInteger);
            }
            foreach (XmlNode xmlNode in xmlElement.ChildNodes) {
                if (xmlNode is XmlElement) {
                    XmlElement childXmlElement = (XmlElement) xmlNode;
                    if (IdpList.IsValid(childXmlElement)) {
                        _idpList = new IdpList(childXmlElement);
                    }
                    else if (childXmlElement.LocalName.Equals("RequesterID") &&
                        childXmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol")) {
                        _requesterIds.Add(childXmlElement.InnerText.Trim());
                    }
                }
            }
        }

        public IdpList IdpList {
            get { return _idpList; }
            set { _idpList = value; }
        }

        public int ProxyCount {
            get { return _proxyCount; }
            set { _proxyCount = value; }
        }

        public IList<string> RequesterIds {
            get { return _requesterIds; }
        }

        public static bool IsValid(XmlElement xmlElement) {
            return xmlElement.LocalName.Equals("Scoping") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "samlp", "Scoping", "urn:oasis:names:tc:SAML:2.0:protocol");
            // A count of 0 is written as "0"; only negative values are left out.
            if (_proxyCount >= 0) {
                xmlElement.SetAttribute("ProxyCount", _proxyCount.ToString());
            }
            if (_idpList != null) {
                xmlElement.AppendChild(_idpList.GetXml(xmlDocument));
            }
            foreach (string requesterId in _requesterIds) {
                XmlElement requesterIdElement = xmlDocument.CreateElement(
                    "samlp", "RequesterID", "urn:oasis:names:tc:SAML:2.0:protocol");
                // Putting the ID in a text node means characters such as & are escaped when the
                // XML is written.
                requesterIdElement.AppendChild(xmlDocument.CreateTextNode(requesterId));
                xmlElement.AppendChild(requesterIdElement);
            }
            return xmlElement;
        }
    }
}

/*
 * Holds the validity window of a SAML 1.1 assertion in UTC, from NotBefore inclusive to
 * NotOnOrAfter exclusive. A bound that is absent stays at DateTime.MinValue or DateTime.MaxValue,
 * meaning open. GetXml leaves such a bound out, so reading and writing keep the same bounds
 * present.
 */
using System;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// The saml:Conditions element: the time window NotBefore .. NotOnOrAfter of an assertion.
    /// </summary>
    public class Conditions : SamlObject
    {
        private DateTime _notBefore = DateTime.MinValue;
        private DateTime _notOnOrAfter = DateTime.MaxValue;

        /// <summary>
        /// Builds a window centred on now: a span of five minutes at 12:00 UTC gives 11:55 to
        /// 12:05.
        /// </summary>
        public Conditions(TimeSpan timeSpan)
            : base(null)
        {
            DateTime currentTimeUtc = DateTime.UtcNow;
            _notBefore = currentTimeUtc.Subtract(timeSpan);
            _notOnOrAfter = currentTimeUtc.Add(timeSpan);
        }

        public Conditions(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a SAML 1.1 Conditions.");
            }
            if (xmlElement.HasAttribute("NotBefore"))
            {
                // Attribute values are trimmed before parsing; a missing attribute keeps the open
                // default.
                _notBefore = Tools.FromSamlDateStringToDateTime(xmlElement.GetAttribute("NotBefore").Trim());
            }
            if (xmlElement.HasAttribute("NotOnOrAfter"))
            {
                _notOnOrAfter = Tools.FromSamlDateStringToDateTime(xmlElement.GetAttribute("NotOnOrAfter").Trim());
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Conditions") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:assertion");
        }

        /// <summary>
        /// Whether the current time lies in the window.
        /// </summary>
        public bool IsWithin()
        {
            DateTime currentTimeUtc = DateTime.UtcNow;
            // The end is exclusive: with NotOnOrAfter at 12:05, the check is true at 12:04:59 and
            // false at 12:05:00.
            return currentTimeUtc >= _notBefore && currentTimeUtc < _notOnOrAfter;
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "Conditions", "urn:oasis:names:tc:SAML:1.0:assertion");
            if (_notBefore != DateTime.MinValue)
            {
                xmlElement.SetAttribute("NotBefore", Tools.FromDateTimeToSamlDateString(_notBefore));
            }
            if (_notOnOrAfter != DateTime.MaxValue)
            {
                xmlElement.SetAttribute("NotOnOrAfter", Tools.FromDateTimeToSamlDateString(_notOnOrAfter));
            }
            return xmlElement;
        }
    }
}

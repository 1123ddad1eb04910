/*
 * Holds what SAML 2.0 request messages share: the ID, Version, IssueInstant, Destination and
 * Consent attributes, plus the Issuer, Signature and Extensions children. A subclass such as
 * ArtifactResolve passes its element to the parsing constructor here and then reads its own
 * children. Its GetXml creates the element, calls UpdateXml and appends its own children
 * afterwards. Absent optional values stay null, or MinValue for IssueInstant, and UpdateXml skips
 * them, so parsing and writing keep the same set of attributes.
 */
using System;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    public abstract class RequestAbstractType : SignableSaml2Object
    {
        private string _consent;
        private string _destination;
        private Extensions _extensions;
        private string _id;
        private DateTime _issueInstant;
        private Issuer _issuer;
        private string _version;

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestAbstractType"/> class.
        /// </summary>
        protected RequestAbstractType()
            : base(null)
        {
            // A new request ends up with a generated ID, version 2.0 and the current UTC time, so
            // all three required attributes are written without further setup.
            _issueInstant = DateTime.MinValue;
            _id = SamlSettings.IdentifierGenerator.Generate();
            _version = "2.0";
            _issueInstant = DateTime.UtcNow;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestAbstractType"/> class.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        protected RequestAbstractType(XmlElement xmlElement)
            : base(xmlElement)
        {
            // Stays MinValue when the attribute is missing, and UpdateXml reads that as absent.
            _issueInstant = DateTime.MinValue;

            if (xmlElement.HasAttribute("ID"))
            {
                _id = xmlElement.GetAttribute("ID").Trim();
            }

            if (xmlElement.HasAttribute("Version"))
            {
                _version = xmlElement.GetAttribute("Version").Trim();
            }

            if (xmlElement.HasAttribute("IssueInstant"))
            {
                _issueInstant = Tools.FromSamlDateStringToDateTime(xmlElement.GetAttribute("IssueInstant").Trim());
            }

            if (xmlElement.HasAttribute("Destination"))
            {
                _destination = xmlElement.GetAttribute("Destination").Trim();
            }

            if (xmlElement.HasAttribute("Consent"))
            {
                _consent = xmlElement.GetAttribute("Consent").Trim();
            }

            // Only Signature, Issuer and Extensions are picked up here; other children are left
            // for the subclass constructor. For each of these types, a later duplicate replaces an
            // earlier one.
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    XmlElement childElement = (XmlElement)childNode;
                    if (IsSignatureElement(childElement))
                    {
                        // The signature is kept as the raw element in the inherited field, so
                        // UpdateXml can copy it into new output unchanged.
                        _signatureElement = childElement;
                    }
                    else if (Issuer.IsValid(childElement))
                    {
                        _issuer = new Issuer(childElement);
                    }
                    else if (Extensions.IsValid(childElement))
                    {
                        _extensions = new Extensions(childElement);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the XML.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        protected virtual void UpdateXml(XmlElement xmlElement)
        {
            // Attributes go first, and then the children are appended in the order Issuer,
            // Signature, Extensions, so a subclass that appends after this call places its content
            // after them. Children are built through xmlElement.OwnerDocument, so the element must
            // already belong to the document being written.
            if (!string.IsNullOrEmpty(_id))
            {
                xmlElement.SetAttribute("ID", _id);
            }

            if (!string.IsNullOrEmpty(_version))
            {
                xmlElement.SetAttribute("Version", _version);
            }

            if (IssueInstant != DateTime.MinValue)
            {
                // Converted with Tools.FromDateTimeToSamlDateString, the counterpart of the parser
                // used in the constructor.
                xmlElement.SetAttribute("IssueInstant", Tools.FromDateTimeToSamlDateString(_issueInstant));
            }

            if (!string.IsNullOrEmpty(Destination))
            {
                xmlElement.SetAttribute("Destination", Destination);
            }

            if (!string.IsNullOrEmpty(Consent))
            {
                xmlElement.SetAttribute("Consent", Consent);
            }

            if (Issuer != null)
            {
                xmlElement.AppendChild(Issuer.GetXml(xmlElement.OwnerDocument));
            }

            // ImportNode copies the stored signature into the output document, because a node
            // owned by another document cannot be appended directly.
            if (_signatureElement != null)
            {
                //the signature element must follow the Issuer element
                xmlElement.AppendChild(xmlElement.OwnerDocument.ImportNode(_signatureElement, true));
            }

            if (_extensions != null)
            {
                xmlElement.AppendChild(_extensions.GetXml(xmlElement.OwnerDocument));
            }
        }

        public string Consent
        {
            get
            {
                return _consent;
            }

            set
            {
                _consent = value;
            }
        }

        public string Destination
        {
            get
            {
                return _destination;
            }

            set
            {
                _destination = value;
            }
        }

        public Extensions Extensions
        {
            get
            {
                return _extensions;
            }

            set
            {
                _extensions = value;
            }
        }

        public override string Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        public DateTime IssueInstant
        {
            get
            {
                return _issueInstant;
            }

            set
            {
                _issueInstant = value;
            }
        }

        public Issuer Issuer
        {
            get
            {
                return _issuer;
            }

            set
            {
                _issuer = value;
            }
        }

        public string Version
        {
            get
            {
                return _version;
            }

            set
            {
                _version = value;
            }
        }
    }
}

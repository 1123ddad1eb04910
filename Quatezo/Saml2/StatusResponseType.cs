/*
 * Holds what SAML 2.0 status responses share: the request-style attributes plus InResponseTo, and
 * the Status child next to Issuer, Signature and Extensions. Subclasses such as ArtifactResponse
 * pass their element to the parsing constructor and then scan the children for their own content.
 * Their GetXml calls UpdateXml before appending anything else. IsSuccess reads the parsed or
 * assigned Status to tell whether the responder reported success. Missing optional values stay
 * null, or MinValue for IssueInstant, and UpdateXml omits them.
 */
using System;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    public abstract class StatusResponseType : SignableSaml2Object
    {
        private string _consent;
        private string _destination;
        private Extensions _extensions;
        private string _id;
        private string _inResponseTo;
        private DateTime _issueInstant;
        private Issuer _issuer;
        /// <summary>
        /// Null when the response had no Status child; IsSuccess then returns false.
        /// </summary>
        private Status _status;
        private string _version;

        protected StatusResponseType()
            : base(null)
        {
            // A new response gets a generated ID, version 2.0 and the current UTC time.
            // InResponseTo, Destination and Consent stay null until they are set.
            _issueInstant = DateTime.MinValue;
            _id = SamlSettings.IdentifierGenerator.Generate();
            _version = "2.0";
            _issueInstant = DateTime.UtcNow;
        }

        protected StatusResponseType(XmlElement xmlElement)
            : base(xmlElement)
        {
            // MinValue marks a missing IssueInstant, so UpdateXml leaves the attribute out again.
            _issueInstant = DateTime.MinValue;

            if (xmlElement.HasAttribute("ID"))
            {
                _id = xmlElement.GetAttribute("ID").Trim();
            }

            if (xmlElement.HasAttribute("InResponseTo"))
            {
                _inResponseTo = xmlElement.GetAttribute("InResponseTo").Trim();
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

            // Children other than Signature, Issuer, Extensions and Status are left to the
            // subclass, as ArtifactResponse does with its message. For each recognised type, a
            // later duplicate replaces an earlier one.
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    XmlElement childElement = (XmlElement)childNode;
                    if (IsSignatureElement(childElement))
                    {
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
                    else if (Status.IsValid(childElement))
                    {
                        _status = new Status(childElement);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the status code of this response is success.
        /// </summary>
        /// <returns>true if the status code is success; otherwise, false.</returns>
        public bool IsSuccess()
        {
            // Success needs a Status with a StatusCode whose Code equals the success URN exactly.
            // A missing Status or StatusCode, or any other code such as a requester or responder
            // error, yields false rather than throwing.
            return _status != null && _status.StatusCode != null && _status.StatusCode.Code != null && _status.StatusCode.Code == "urn:oasis:names:tc:SAML:2.0:status:Success";
        }

        protected void UpdateXml(XmlElement xmlElement)
        {
            // Attributes are written first, and then Issuer, Signature, Extensions and Status are
            // appended in that order, so anything a subclass appends afterwards follows Status.
            // Children are built through the element's OwnerDocument, so it must already belong to
            // the document being written.
            if (!string.IsNullOrEmpty(_id))
            {
                xmlElement.SetAttribute("ID", _id);
            }

            // Written only when set, so a response built without InResponseTo carries no such
            // attribute.
            if (!string.IsNullOrEmpty(_inResponseTo))
            {
                xmlElement.SetAttribute("InResponseTo", _inResponseTo);
            }

            if (!string.IsNullOrEmpty(_version))
            {
                xmlElement.SetAttribute("Version", _version);
            }

            if (IssueInstant != DateTime.MinValue)
            {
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

            // The stored signature is imported as a deep copy, because a node owned by another
            // document cannot be appended directly.
            if (_signatureElement != null)
            {
                //the signature element must follow the Issuer element
                xmlElement.AppendChild(xmlElement.OwnerDocument.ImportNode(_signatureElement, true));
            }

            if (_extensions != null)
            {
                xmlElement.AppendChild(_extensions.GetXml(xmlElement.OwnerDocument));
            }

            // Status is appended last among the shared children, matching the SAML order Issuer,
            // Signature, Extensions, Status.
            if (_status != null)
                xmlElement.AppendChild(_status.GetXml(xmlElement.OwnerDocument));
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

        /// <summary>
        /// The ID of the request this response answers, read from and written to the InResponseTo
        /// attribute.
        /// </summary>
        public string InResponseTo
        {
            get
            {
                return _inResponseTo;
            }

            set
            {
                _inResponseTo = value;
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

        /// <summary>
        /// Assigning a new Status changes both what IsSuccess reports and what UpdateXml writes.
        /// </summary>
        public Status Status
        {
            get
            {
                return _status;
            }

            set
            {
                _status = value;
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

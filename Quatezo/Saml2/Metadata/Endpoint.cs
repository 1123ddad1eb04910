using System;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    /// <summary>
    /// This class defines the implementation of the EndpointType type as defined 
    /// by SAML V2.0 Metadata.
    /// </summary>
    public abstract class Endpoint : SamlObject
    {
        /// <summary>
        /// The binding used by this endpoint.
        /// </summary>
        private String _binding;
        /// <summary>
        /// The location of the endpoint.
        /// </summary>
        private String _location;
        /// <summary>
        /// The response location of the endpoint.
        /// </summary>
        private String _responseLocation;

        /// <summary>
        /// Creates an instance of EndpointType.
        /// </summary>
        protected Endpoint()
            : base(null)
        {

        }

        /// <summary>
        /// Creates an instance of EndpointType with an XmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        protected Endpoint(XmlElement xmlElement)
            : base(xmlElement)
        {
            /// An attribute of the endpoint is the binding specified using an absolute URI.
            if (xmlElement.HasAttribute("Binding"))
            {
                // Attribute values are trimmed here, unlike NameIdType, which keeps attribute
                // whitespace.
                _binding = xmlElement.GetAttribute("Binding").Trim();
            }

            /// An attribute of the endpoint is the location (endpoint) as a URI.
            if (xmlElement.HasAttribute("Location"))
            {
                _location = xmlElement.GetAttribute("Location").Trim();
            }

            /// You can optionally specify a different response location.
            if (xmlElement.HasAttribute("ResponseLocation"))
            {
                _responseLocation = xmlElement.GetAttribute("ResponseLocation").Trim();
            }
        }

        /// <summary>
        /// The values are stored as given; null or empty ones are left out by UpdateXml.
        /// </summary>
        protected Endpoint(string binding, string location, string responseLocation)
            : base(null)
        {
            _binding = binding;
            _location = location;
            _responseLocation = responseLocation;
        }

        /// <summary>
        /// Virtual so indexed endpoints can add index and isDefault after these common attributes.
        /// </summary>
        protected virtual void UpdateXml(XmlElement xmlElement)
        {
            // A missing or empty value produces no attribute rather than an empty one.
            if (!(String.IsNullOrEmpty(this._binding)))
            {
                xmlElement.SetAttribute("Binding", _binding);
            }
            if (!(String.IsNullOrEmpty(this._location)))
            {
                xmlElement.SetAttribute("Location", _location);
            }
            if (!(String.IsNullOrEmpty(this._responseLocation)))
            {
                xmlElement.SetAttribute("ResponseLocation", _responseLocation);
            }
        }

        /// <summary>
        /// The binding used by this endpoint.
        /// </summary>
        public string Binding
        {
            get { return _binding; }
            set { _binding = value; }
        }

        /// <summary>
        /// The location of the endpoint.
        /// </summary>
        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        /// <summary>
        /// The response location of the endpoint.
        /// </summary>
        public string ResponseLocation
        {
            get { return _responseLocation; }
            set { _responseLocation = value; }
        }
    }
}

using System;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    /// <summary>
    /// This class defines the common implementation of endpoints defined in SAML V2.0 Metadata.
    /// </summary>
    public abstract class IndexedEndpointType : Endpoint
    {
        /// <summary>
        /// Defaults to 0 when the XML has no index attribute.
        /// </summary>
        private int _index;
        /// <summary>
        /// Defaults to false when the XML has no isDefault attribute.
        /// </summary>
        private bool _isDefault;

        protected IndexedEndpointType()
        {
        }

        /// <summary>
        /// Creates an instance of EndpointType using an XmlElement.
        /// </summary>
        /// <param name="xmlElement">The XmlElement instance to use to construct the EndpointType instance.</param>
        protected IndexedEndpointType(XmlElement xmlElement) : base(xmlElement)
        {
            /// An attribute of the endpoint is a unique integer index. This index can be used 
            /// in an authentication request as a way to index to the actual name of the endpoint.
            if (xmlElement.HasAttribute("index"))
            {
                // A non-integer value, or one outside the Int32 range, such as "1.5" or
                // "99999999999", throws instead of falling back to 0.
                if (!Int32.TryParse(xmlElement.GetAttribute("index").Trim(), out _index))
                {
                    throw new SamlException(SamlExceptionStatus.FailedToConvertIndexToInteger);
                }
            }

            // An endpoint can also be specified as being the default.
            if (xmlElement.HasAttribute("isDefault"))
            {
                _isDefault = XmlBoolean.ToBoolean(xmlElement.GetAttribute("isDefault").Trim());
            }
        }

        /// <summary>
        /// Initializes an instance of IndexedEndpointType with the provided index and whether
        /// the endpoint is the default or not.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="isDefault">Specified whether the endpoint is the default endpoint.</param>
        protected IndexedEndpointType(int index, bool isDefault)
        {
            _index = index;
            _isDefault = isDefault;
        }

        /// <summary>
        /// Calls the base first so Binding, Location and ResponseLocation come before index and
        /// isDefault.
        /// </summary>
        protected override void UpdateXml(XmlElement xmlElement)
        {
            base.UpdateXml(xmlElement);
            // Always written, even when never set, so an endpoint read without an index comes back
            // out with index="0".
            xmlElement.SetAttribute("index", _index.ToString());
            // Written as lowercase "true" or "false" every time, even when the source XML had no
            // isDefault attribute.
            xmlElement.SetAttribute("isDefault", _isDefault ? "true" : "false");
        }

        /// <summary>
        /// An integer that indexes this Endpoint within the EndpointCollection.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// A boolean that is true iff this endpoint is the default endpoint.
        /// </summary>
        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; }
        }
    }
}

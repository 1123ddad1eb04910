using System;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// This class models the NameIdType type defined by the SAML V2.0 Assertion Schema.
    /// </summary>
    public abstract class NameIdType : SamlObject
    {
        #region Members
        /// <summary>
        /// Each optional attribute stays null when absent from the XML, and UpdateXml writes only
        /// those that are non-empty.
        /// </summary>
        private string _format;
        private string _nameIdentifier;
        private string _nameQualifier;
        private string _spNameQualifier;
        private string _spProvidedId;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an instance of the NameIdType that is ignorant of the underlying name identifier format.
        /// </summary>
        protected NameIdType()
            : base(null)
        {
        }

        /// <summary>
        /// Creates an instance of the NameIdType that is ignorant of the underlying name identifier format.
        /// </summary>
        /// <param name="nameId">The name identifier.</param>
        protected NameIdType(string nameId)
            : base(null)
        {
            // Only the name text is set, so every qualifier, Format and SPProvidedID stays null
            // and is left out of the XML.
            _nameIdentifier = nameId;
        }
        
        /// <summary>
        /// Reads the element text and optional attributes without checking the element's name or
        /// namespace; subclasses check it after this runs.
        /// </summary>
        protected NameIdType(XmlElement xmlElement)
            : base(xmlElement)
        {
            // Get the name
            _nameIdentifier = xmlElement.InnerText.Trim();

            // The element text is trimmed, but attribute values are stored exactly as read,
            // whitespace included.
            if (xmlElement.HasAttribute("NameQualifier"))
            {
                // A present but empty attribute is stored as "", which UpdateXml then leaves out,
                // so it does not round-trip.
                _nameQualifier = xmlElement.GetAttribute("NameQualifier");
            }

            if (xmlElement.HasAttribute("SPNameQualifier"))
            {
                _spNameQualifier = xmlElement.GetAttribute("SPNameQualifier");
            }

            if (xmlElement.HasAttribute("Format"))
            {
                _format = xmlElement.GetAttribute("Format");
            }

            if (xmlElement.HasAttribute("SPProvidedID"))
            {
                _spProvidedId = xmlElement.GetAttribute("SPProvidedID");
            }
        }
        #endregion

        /// <summary>
        /// Contructs an instance of NameIdType.
        /// </summary>
        /// <param name="nameId">The name identifier.</param>
        /// <param name="nameQualifier">The nameId qualifier.</param>
        /// <param name="spNameQualifier">The service provider name qualifier.</param>
        /// <param name="format">The name identifier format.</param>
        /// <param name="spProvidedId">The service provider provided identifier.</param>
        protected NameIdType(string nameId, string nameQualifier, 
            string spNameQualifier, string format, string spProvidedId)
            : base(null)
        {
            _nameIdentifier = nameId;
            _nameQualifier = nameQualifier;
            _spNameQualifier = spNameQualifier;
            _format = format;
            _spProvidedId = spProvidedId;
        }

        /// <summary>
        /// Fills the caller's element: the name becomes its text, and the optional attributes are
        /// added only when non-empty.
        /// </summary>
        protected void UpdateXml(XmlElement xmlElement)
        {
            // Set the value of the elements
            xmlElement.InnerText = _nameIdentifier;
            
            // Null and "" are treated alike here: either way the attribute is not written.
            if (!(String.IsNullOrEmpty(this._nameQualifier)))
            {
                xmlElement.SetAttribute("NameQualifier", _nameQualifier);
            }
            if (!(String.IsNullOrEmpty(this._spNameQualifier)))
            {
                xmlElement.SetAttribute("SPNameQualifier", _spNameQualifier);
            }
            if (!(String.IsNullOrEmpty(this._format)))
            {
                // Writes through the Format property, which returns the same field, so a value
                // read from XML comes back unchanged.
                xmlElement.SetAttribute("Format", Format);
            }
            if (!(String.IsNullOrEmpty(this._spProvidedId)))
            {
                xmlElement.SetAttribute("SPProvidedID", _spProvidedId);
            }
        }

        #region NameIdType Properties
        /// <summary>
        /// The format of the name attribute.
        /// </summary>
        public string Format
        {
            get { return _format; }
            set { _format = value; }
        }

        /// <summary>
        /// The name identifier.
        /// </summary>
        public string NameIdentifier
        {
            get { return _nameIdentifier; }
            set { _nameIdentifier = value; }
        }

        /// <summary>
        /// The name qualifier.
        /// </summary>
        public string NameQualifier
        {
            get { return _nameQualifier; }
            set { _nameQualifier = value; }
        }

        /// <summary>
        /// The name qualifier for the service provider.
        /// </summary>
        public string SpNameQualifier
        {
            get { return _spNameQualifier; }
            set { _spNameQualifier = value; }
        }

        /// <summary>
        /// The name identifier for the service provider.
        /// </summary>
        public string SpProvidedId
        {
            get { return _spProvidedId; }
            set { _spProvidedId = value; }
        }
        #endregion
    }
}

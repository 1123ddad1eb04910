namespace Quatezo.Saml2.Metadata
{
    using System.Xml;

    /// <summary>
    /// This class models the LocalizedString element of SAML V2.0 Metadata.
    /// </summary>
    public class LocalizedString
    {
        /// <summary>
        /// Null means no language tag; Update then writes no xml:lang attribute.
        /// </summary>
        private string _language;
        /// <summary>
        /// Both the text and the language are trimmed when read from XML.
        /// </summary>
        private string _localizedString;

        /// <summary>
        /// Constructs an instance of LocalizedString with an XmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        public LocalizedString(XmlElement xmlElement)
        {
            /// The localized text is the text of the element.
            _localizedString = xmlElement.InnerText.Trim();

            /// Optional language tag encoded as an xml:lang attribute
            _language = xmlElement.HasAttribute("xml:lang") ? xmlElement.GetAttribute("xml:lang").Trim() : null;
        }

        /// <summary>
        /// Constructs an instance of LocalizedString.
        /// </summary>
        /// <param name="localizedString">The string localized string to set.</param>
        /// <param name="language">A language tag to associated with the localizedString.</param>
        public LocalizedString(string localizedString, string language)
        {
            // Values are stored untrimmed.
            _language = language;
            _localizedString = localizedString;
        }

        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }

        public string String
        {
            get { return _localizedString; }
            set { _localizedString = value; }
        }

        /// <summary>
        /// Compares the language and text joined with '$'. For example, "en" and "Hi" give "en$Hi".
        /// A null language joins as empty, so null and "" count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            LocalizedString ls = obj as LocalizedString;
            if (ls == null)
            {
                return false;
            }
            // Two instances with the same language and text are equal, even when they are
            // different objects.
            return _language + '$' + _localizedString == ls._language + '$' + ls._localizedString;
        }

        /// <summary>
        /// Writes into the element the caller already created, which must belong to a document
        /// because OwnerDocument is used to make the text node.
        /// </summary>
        internal void Update(XmlElement parentXmlElement)
        {
            if (!(string.IsNullOrEmpty(_language)))
            {
                parentXmlElement.SetAttribute("xml:lang", _language);
            }
            // A text node is appended even for null text, giving empty element content.
            parentXmlElement.AppendChild(parentXmlElement.OwnerDocument.CreateTextNode(_localizedString));
        }

        /// <summary>
        /// Hashes the same joined string that Equals compares, so equal instances always have equal
        /// hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return (_language + '$' + _localizedString).GetHashCode();
        }

        /// <summary>
        /// Both null gives true; exactly one null gives false, and no instance member is called on
        /// a null side.
        /// </summary>
        public static bool operator ==(LocalizedString x, LocalizedString y)
        {
            if (ReferenceEquals(x, null) && ReferenceEquals(y, null))
            {
                return true;
            }
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return false;
            }

            return x._language + '$' + x._localizedString == y._language + '$' + y._localizedString;
        }

        /// <summary>
        /// Written as the exact inverse of ==, including how nulls are handled.
        /// </summary>
        public static bool operator !=(LocalizedString x, LocalizedString y)
        {
            if (ReferenceEquals(x, null) && ReferenceEquals(y, null))
            {
                return false;
            }
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return true;
            }

            return x._language + '$' + x._localizedString != y._language + '$' + y._localizedString;
        }
    }
}

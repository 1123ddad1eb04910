using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// Base of the SAML 2.0 subject queries: a request that names the Subject it asks about.
    /// </summary>
    public abstract class SubjectQuery : RequestAbstractType
    {
        private Subject _subject;

        protected SubjectQuery()
        {
        }

        protected SubjectQuery(XmlElement xmlElement)
            : base(xmlElement)
        {
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                XmlElement childElement = childNode as XmlElement;
                if (childElement != null && Subject.IsValid(childElement))
                {
                    _subject = new Subject(childElement);
                }
            }
        }

        /// <summary>
        /// Writes the request attributes and children, then the Subject.
        /// </summary>
        protected override void UpdateXml(XmlElement xmlElement)
        {
            base.UpdateXml(xmlElement);
            if (_subject != null)
            {
                xmlElement.AppendChild(_subject.GetXml(xmlElement.OwnerDocument));
            }
        }

        public Subject Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
    }
}

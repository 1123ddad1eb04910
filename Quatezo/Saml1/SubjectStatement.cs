using System.Xml;

namespace Quatezo.Saml1
{
    /// <summary>
    /// Base of the statements about a subject; the saml:Subject is their first child.
    /// </summary>
    public abstract class SubjectStatement : Statement
    {
        private Subject _subject;

        protected SubjectStatement(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (xmlElement == null)
            {
                return;
            }
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement && Subject.IsValid((XmlElement)childNode))
                {
                    _subject = new Subject((XmlElement)childNode);
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the Subject, if any, into the statement element.
        /// </summary>
        protected void AppendSubject(XmlElement xmlElement, XmlDocument xmlDocument)
        {
            if (_subject != null)
            {
                xmlElement.AppendChild(_subject.GetXml(xmlDocument));
            }
        }

        public Subject Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
    }
}

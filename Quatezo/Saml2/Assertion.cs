/*
 * Models a SAML 2.0 assertion by parsing an Assertion element into typed parts, exposing them as
 * properties and writing them back with GetXml in the schema order shown below. Recognised
 * children are written back, while any child that none of the IsValid checks accepts is dropped.
 * Attribute lookups walk the AttributeStatement entries in statement order, and the setters append
 * new statements rather than editing existing ones. Signing renders the assertion once into the
 * inherited _document through CreateSignedXml, and ISerializable support stores the whole
 * assertion as its XML string.
 */
using System.Xml;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using System.Runtime.Serialization;
using System.Security;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    /// <summary>
    /// The <see cref="Assertion"/> element is of type AssertionType, which is defined as follows:
    /// <![CDATA[
    /// <complexType name="AssertionType">
    ///     <sequence> 
    ///         <element ref="saml:Issuer"/>
    ///         <element ref="ds:Signature" minOccurs="0"/>
    ///         <element ref="saml:Subject" minOccurs="0"/>
    ///         <element ref="saml:Conditions" minOccurs="0"/>
    ///         <element ref="saml:Advice" minOccurs="0"/>
    ///         <choice minOccurs="0" maxOccurs="unbounded">
    ///             <element ref="saml:Statement"/>
    ///             <element ref="saml:AuthnStatement"/>
    ///             <element ref="saml:AuthzDecisionStatement"/>
    ///             <element ref="saml:AttributeStatement"/> 
    ///         </choice>
    ///     </sequence> 
    ///     <attribute name="Version" type="string" use="required"/>
    ///     <attribute name="ID" type="ID" use="required"/>
    ///     <attribute name="IssueInstant" type="dateTime" use="required"/>
    /// </complexType>
    /// ]]>
    /// </summary>
    public class Assertion : SignableSaml2Object, ISerializable
    {
        private Advice _advice;
        private Conditions _conditions;
        private string _id;
        private DateTime _issueInstant;
        private Issuer _issuer;
        /// <summary>
        /// Holds every statement in document order, mixing AuthnStatement, AuthzDecisionStatement
        /// and AttributeStatement entries; the typed getters filter it on demand.
        /// </summary>
        private IList<Statement> _statements;
        private Subject _subject;
        private string _version;

        /// <summary>
        /// A new assertion gets version 2.0, an ID from the configured generator and the current
        /// UTC time, so GetXml emits all three required attributes without further setup.
        /// </summary>
        public Assertion()
            : base(null)
        {
            _statements = new List<Statement>();
            _version = "2.0";
            _id = SamlSettings.IdentifierGenerator.Generate();
            _issueInstant = DateTime.UtcNow;
        }

        public Assertion(XmlElement xmlElement)
            : base(xmlElement)
        {
            // MinValue marks a missing IssueInstant, and GetXml omits the attribute in that case,
            // so an absent value stays absent on output.
            _issueInstant = DateTime.MinValue;
            _statements = new List<Statement>();

            if (!IsValid(xmlElement))
            {
                throw new SamlException(SamlExceptionStatus.XmlIsNotASaml20Assertion);
            }

            if (xmlElement.HasAttribute("Version"))
            {
                _version = xmlElement.GetAttribute("Version").Trim();
            }

            if (xmlElement.HasAttribute("ID"))
            {
                _id = xmlElement.GetAttribute("ID").Trim();
            }

            if (xmlElement.HasAttribute("IssueInstant"))
            {
                _issueInstant = Tools.FromSamlDateStringToDateTime(xmlElement.GetAttribute("IssueInstant").Trim());
            }

            // Because of the else-if chain, each child matches at most one type, and Signature is
            // checked first. For Issuer, Subject, Conditions and Advice a later duplicate replaces
            // an earlier one, while all statements are kept in order.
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
                    else if (Subject.IsValid(childElement))
                    {
                        _subject = new Subject(childElement);
                    }
                    else if (Conditions.IsValid(childElement))
                    {
                        _conditions = new Conditions(childElement);
                    }
                    else if (Advice.IsValid(childElement))
                    {
                        _advice = new Advice(childElement);
                    }
                    else if (AuthnStatement.IsValid(childElement))
                    {
                        _statements.Add(new AuthnStatement(childElement));
                    }
                    else if (AuthzDecisionStatement.IsValid(childElement))
                    {
                        _statements.Add(new AuthzDecisionStatement(childElement));
                    }
                    else if (AttributeStatement.IsValid(childElement))
                    {
                        _statements.Add(new AttributeStatement(childElement));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds from the XML string that GetObjectData stored under "Assertion". It goes
        /// through the string constructor and then the element constructor, so the same validation
        /// applies.
        /// </summary>
        protected Assertion(SerializationInfo info, StreamingContext context)
            : this(info.GetString("Assertion"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Assertion"/> class.
        /// </summary>
        /// <param name="xmlString">The XML string.</param>
        public Assertion(string xmlString)
            : this(Tools.StringToXmlElement(xmlString))
        {
        }

        /// <summary>
        /// Selects the assertions in specified XML element.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns></returns>
        public static IList<XmlElement> Select(XmlElement xmlElement)
        {
            IList<XmlElement> elements = new List<XmlElement>();
            // Matching on local-name and namespace-uri finds assertions under any prefix without a
            // namespace manager. The leading // searches the whole document that owns xmlElement,
            // not only its descendants.
            const string xPathExpressionString = "//*[local-name(.) = 'Assertion' and namespace-uri(.) = 'urn:oasis:names:tc:SAML:2.0:assertion']";

            foreach (XmlElement selectedAssertionElement in xmlElement.SelectNodes(xPathExpressionString))
            {
                // When the helper reports true, the element is passed through
                // Tools.MakeXmlElement. Otherwise the node from the source document itself is
                // returned, so changes to it affect that document.
                if (Tools.HasParentWithoutNamespace(selectedAssertionElement))
                {
                    elements.Add(Tools.MakeXmlElement(selectedAssertionElement));
                }
                else
                {
                    elements.Add(selectedAssertionElement);
                }
            }

            return elements;
        }

        protected override SignedXml CreateSignedXml()
        {
            // The document is rendered only on the first call and stored in the inherited field;
            // later calls reuse it.
            if (_document == null)
            {
                XmlElement element = GetXml();
                _document = element.OwnerDocument;
            }
            return new SignedXmlWithIdResolvingSupport(_document);
        }

        public IList<AttributeStatement> AttributeStatements
        {
            get
            {
                // Each call builds a new list, so adding to or removing from it does not change
                // the assertion. The null check covers a null assigned through Statements.
                IList<AttributeStatement> attributeStatements = new List<AttributeStatement>();
                if (_statements != null)
                {
                    foreach (Statement statement in _statements)
                    {
                        if (statement is AttributeStatement)
                        {
                            attributeStatements.Add((AttributeStatement)statement);
                        }
                    }
                }

                return attributeStatements;
            }
        }

        public IList<AuthnStatement> AuthenticationStatements
        {
            get
            {
                // Same filtering as AttributeStatements, keeping AuthnStatement entries in
                // statement order.
                IList<AuthnStatement> authenticationStatements = new List<AuthnStatement>();

                if (_statements != null)
                {
                    foreach (Statement statement in _statements)
                    {
                        if (statement is AuthnStatement)
                        {
                            authenticationStatements.Add((AuthnStatement)statement);
                        }
                    }
                }

                return authenticationStatements;
            }
        }

        public IList<AuthzDecisionStatement> AuthorizationDecisionStatements
        {
            get
            {
                // Same filtering again, keeping AuthzDecisionStatement entries; an empty list
                // comes back when there are none.
                IList<AuthzDecisionStatement> authorizationDecisionStatements = new List<AuthzDecisionStatement>();

                if (_statements != null)
                {
                    foreach (Statement statement in _statements)
                    {
                        if (statement is AuthzDecisionStatement)
                        {
                            authorizationDecisionStatements.Add((AuthzDecisionStatement)statement);
                        }
                    }
                }

                return authorizationDecisionStatements;
            }
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Assertion") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement assertionElement = xmlDocument.CreateElement("saml", "Assertion", "urn:oasis:names:tc:SAML:2.0:assertion");

            if (!string.IsNullOrEmpty(_version))
            {
                assertionElement.SetAttribute("Version", _version);
            }

            if (!string.IsNullOrEmpty(_id))
            {
                assertionElement.SetAttribute("ID", _id);
            }

            if (_issueInstant != DateTime.MinValue)
            {
                // Dates are written through Tools.FromDateTimeToSamlDateString, the counterpart of
                // the parsing helper used in the constructor.
                assertionElement.SetAttribute("IssueInstant", Tools.FromDateTimeToSamlDateString(_issueInstant));
            }

            if (_issuer != null)
                assertionElement.AppendChild(_issuer.GetXml(xmlDocument));

            // ImportNode is needed because a node owned by another document cannot be appended
            // directly; the stored signature element is left as it is.
            if (SignatureElement != null)
            {
                //we need the signature element to be 2nd in the Assertion node
                assertionElement.AppendChild(xmlDocument.ImportNode(SignatureElement, true));
            }

            if (_subject != null)
                assertionElement.AppendChild(_subject.GetXml(xmlDocument));

            if (_conditions != null)
                assertionElement.AppendChild(_conditions.GetXml(xmlDocument));

            if (_advice != null)
                assertionElement.AppendChild(_advice.GetXml(xmlDocument));

            // Statements are written after Advice in list order. This loop has no null check, so
            // Statements must hold a list when GetXml runs.
            foreach (Statement statement in _statements)
            {
                assertionElement.AppendChild(statement.GetXml(xmlDocument));
            }

            return assertionElement;
        }

        public Advice Advice
        {
            get
            {
                return _advice;
            }

            set
            {
                _advice = value;
            }
        }

        public Conditions Conditions
        {
            get
            {
                return _conditions;
            }

            set
            {
                _conditions = value;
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

        /// <summary>
        /// Replacing the list changes what GetXml writes and what the attribute lookups search, and
        /// SetAttributeValue adds to whatever list is assigned here.
        /// </summary>
        public IList<Statement> Statements
        {
            get
            {
                return _statements;
            }

            set
            {
                _statements = value;
            }
        }

        public Subject Subject
        {
            get
            {
                return _subject;
            }

            set
            {
                _subject = value;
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

        public IList<Attribute> GetAttributes(string attributeName)
        {
            // Only UnencryptedAttributes are searched, and names are compared with ordinal,
            // case-sensitive equality. With no match the result is an empty list, never null.
            IList<Attribute> attributes = new List<Attribute>();

            if (_statements != null)
            {
                foreach (Statement statement in _statements)
                {
                    if (statement is AttributeStatement)
                    {
                        AttributeStatement attributeStatement = (AttributeStatement)statement;

                        foreach (Attribute attribute in attributeStatement.UnencryptedAttributes)
                        {
                            if (attribute.Name == attributeName)
                            {
                                attributes.Add(attribute);
                            }
                        }
                    }
                }
            }

            return attributes;
        }

        /// <summary>
        /// Returns the first value of the first attribute whose name matches, scanning statements
        /// in order. The search stops at that attribute even when it has no values. For example, if
        /// the first AttributeStatement holds "mail" with no values and a later one holds "mail"
        /// with one value, the result is null. Null is also returned when nothing matches.
        /// </summary>
        public string GetAttributeValue(string attributeName)
        {
            if (_statements != null)
            {
                foreach (Statement statement in _statements)
                {
                    if (statement is AttributeStatement)
                    {
                        AttributeStatement attributeStatement = (AttributeStatement)statement;

                        foreach (Attribute attribute in attributeStatement.UnencryptedAttributes)
                        {
                            if (attribute.Name == attributeName)
                            {
                                // Values[0] is turned into text with ToString; any remaining
                                // values are ignored.
                                return attribute.Values == null || attribute.Values.Count == 0 ? null : attribute.Values[0].ToString();
                            }
                        }
                    }
                }
            }

            return null;
        }

        public void SetAttributeValue(string name, string attributeValue)
        {
            // Each call appends a new AttributeStatement with a single attribute in the basic name
            // format. Setting the same name twice therefore adds a second statement instead of
            // replacing the first.
            AttributeStatement attributeStatement = new AttributeStatement();
            attributeStatement.Attributes.Add(new Attribute(name, "urn:oasis:names:tc:SAML:2.0:attrname-format:basic", null, attributeValue));
            _statements.Add(attributeStatement);
        }

        /// <summary>
        /// Works like the two-argument overload, but also passes attributeType to the Attribute
        /// constructor.
        /// </summary>
        public void SetAttributeValue(string name, string attributeType, string attributeValue)
        {
            AttributeStatement attributeStatement = new AttributeStatement();
            attributeStatement.Attributes.Add(new Attribute(name, "urn:oasis:names:tc:SAML:2.0:attrname-format:basic", null, attributeType, attributeValue));
            _statements.Add(attributeStatement);
        }

        [SecurityCritical]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The assertion is stored as its XML string, so only what GetXml writes survives a
            // serialisation round trip.
            info.AddValue("Assertion", ToString());
        }

        /// <summary>
        /// Renders through the parameterless GetXml, and this output is also what GetObjectData
        /// stores.
        /// </summary>
        public override string ToString()
        {
            return GetXml().OuterXml;
        }
    }
}

/*
 * Represents a SAML 2.0 AuthnRequest and moves it over HTTP. Incoming requests become an instance
 * through the static Create overloads, which parse a redirect URL through RedirectBindingUtil, or
 * through CreateFromHttpPost, which base64-decodes a form field. Both hand the resulting element
 * to the XmlElement constructor and then attach the relay state. Outgoing requests go the other
 * way: GetXml serializes the fields, and Redirect or SendHttpPost pass that XML to the redirect or
 * POST helpers. The two consumer-service indexes use -1 for not set; both constructors establish
 * this, and GetXml honours it by omitting negative values.
 */
using System;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Web;
using System.Xml;
using Quatezo.Diagnostics;
using Quatezo.Saml;
using Quatezo.Saml.Binding;

namespace Quatezo.Saml2 {
    public class AuthnRequest : RequestAbstractType {
        /// <summary>
        /// -1 means not set; GetXml writes this field and _attributeConsumingServiceIndex only when
        /// they are zero or more.
        /// </summary>
        private int _assertionConsumerServiceIndex;
        private string _assertionConsumerServiceUrl;
        private int _attributeConsumingServiceIndex;
        private Conditions _conditions;
        private bool _forceAuthn;
        private bool _isPassive;
        private NameIdPolicy _nameIdPolicy;
        private string _protocolBinding;
        private string _providerName;
        private RequestedAuthnContext _requestedAuthnContext;
        private Scoping _scoping;
        private Subject _subject;

        /// <summary>
        /// Filled only by the static Create and CreateFromHttpPost methods; instances built
        /// directly by a constructor keep it null, and there is no setter.
        /// </summary>
        private string _relayState;
        public string RelayState {
            get { return _relayState; }
        }

        #region Static methods: Create and CreateFromHttpPost

        public static AuthnRequest Create(HttpRequest httpRequest, AsymmetricAlgorithm key) {
            // RawUrl is the path and query as the client sent them, so the SAMLRequest query
            // parameter is still in it for the parser.
            return Create(httpRequest.RawUrl, "SAMLRequest", key);
        }

        public static AuthnRequest Create(HttpRequest httpRequest, string messageQueryName, AsymmetricAlgorithm key) {
            return Create(httpRequest.RawUrl, messageQueryName, key);
        }

        public static AuthnRequest Create(string redirectUrl, AsymmetricAlgorithm key) {
            return Create(redirectUrl, "SAMLRequest", key);
        }

        /// <summary>
        /// Parses the encoded message named messageQueryName out of redirectUrl, with key handed to
        /// the parser, and copies the relay state it reports onto the new request.
        /// </summary>
        public static AuthnRequest Create(string redirectUrl, string messageQueryName, AsymmetricAlgorithm key) {
            string relayState;
            string signature;
            string signatureAlgorithm;
            XmlElement xmlElement = RedirectBindingUtil.ParseRedirectUrlIntoXml(
                redirectUrl, messageQueryName, key,
                out relayState, out signature, out signatureAlgorithm);
            // The constructor throws SamlException if the parsed element is not an AuthnRequest in
            // the protocol namespace.
            AuthnRequest authnRequest = new AuthnRequest(xmlElement);
            authnRequest._relayState = relayState;

            return authnRequest;
        }

        public static AuthnRequest CreateFromHttpPost(HttpRequest httpRequest) {
            return CreateFromHttpPost(httpRequest, "SAMLRequest");
        }

        public static AuthnRequest CreateFromHttpPost(HttpRequest httpRequest, string messageFormVariableName) {
            string samlRequest = HttpPostBindingUtil.GetAndDecodeFormVariable(httpRequest, messageFormVariableName);
            // A missing or empty form field stops here, and the field name is included in the
            // exception.
            if (string.IsNullOrEmpty(samlRequest)) {
                throw new SamlException(
                    SamlExceptionStatus.MissingRequiredFormVariableInHttpPost,
                    messageFormVariableName);
            }
            string inflatedSamlRequest;
            // The field holds plain base64 of UTF-8 text; an invalid base64 string is rewrapped as
            // FailedToConvertSamlMessage, with the original exception kept as the inner exception.
            try {
                inflatedSamlRequest = Encoding.UTF8.GetString(
                    Convert.FromBase64String(samlRequest));
            }
            catch (Exception exception) {
                throw new SamlException(exception,
                    SamlExceptionStatus.FailedToConvertSamlMessage);
            }

            // The listener check avoids formatting the trace line when nothing is listening.
            if (XTrace.HasListeners()) {
                XTrace.WriteLine("Received AuthnRequest base 64 message: {0}", inflatedSamlRequest);
            }

            // Create the xmlDocument, doing the right things not to resolve
            // external entities.
            XmlDocument xmlDocument =
                new XmlDocument {
                    PreserveWhitespace = true,
                    XmlResolver = null,
                };
            // PreserveWhitespace keeps whitespace nodes as they were posted instead of dropping
            // them. Malformed XML is not rewrapped, so the XmlException from LoadXml reaches the
            // caller unchanged.
            xmlDocument.LoadXml(inflatedSamlRequest);
            XmlElement xmlElement = xmlDocument.DocumentElement;
            
            AuthnRequest authnRequest = new AuthnRequest(xmlElement);
            // The relay state is read from the fixed field name RelayState, whatever
            // messageFormVariableName was.
            authnRequest._relayState = HttpPostBindingUtil.GetAndDecodeFormVariable(httpRequest, "RelayState");
            return authnRequest;
        }

        #endregion

        #region Constructors

        public AuthnRequest() {
            // Both indexes start at -1 (not set) because GetXml treats 0 as a real index to write.
            _assertionConsumerServiceIndex = -1;
            _attributeConsumingServiceIndex = -1;
        }

        public AuthnRequest(XmlElement xmlElement)
            : base(xmlElement) {
            // Defaults are set before validation, so the parsing below overwrites them only when
            // the attribute is present.
            _assertionConsumerServiceIndex = -1;
            _attributeConsumingServiceIndex = -1;
            if (!IsValid(xmlElement)) {
                throw new SamlException(
                    SamlExceptionStatus.XmlIsNotAnAuthenticationRequest);
            }
            // An absent ForceAuthn or IsPassive stays false. GetXml writes both back either way,
            // so a request read without them gains ForceAuthn="false" and IsPassive="false" on
            // output.
            if (xmlElement.HasAttribute("ForceAuthn")) {
                _forceAuthn = ConversionUtil.ParseBoolean(
                    xmlElement.GetAttribute("ForceAuthn").Trim());
            }
            if (xmlElement.HasAttribute("IsPassive")) {
                _isPassive = ConversionUtil.ParseBoolean(
                    xmlElement.GetAttribute("IsPassive").Trim());
            }
            if (xmlElement.HasAttribute("ProtocolBinding")) {
                _protocolBinding = xmlElement.GetAttribute(
                    "ProtocolBinding").Trim();
            }
            // TryParse reads the trimmed attribute straight into the field: " 3 " gives 3, while
            // "abc" throws FailedToConvertIndexToInteger. A parsed "-2" is kept, but GetXml will
            // omit it as not set.
            if (xmlElement.HasAttribute("AssertionConsumerServiceIndex")) {
                bool success = int.TryParse(xmlElement.GetAttribute(
                    "AssertionConsumerServiceIndex").Trim(),
                    out _assertionConsumerServiceIndex);
                if (!success) {
                    throw new SamlException(
                        SamlExceptionStatus.FailedToConvertIndexToInteger);
                }
            }
            if (xmlElement.HasAttribute("AssertionConsumerServiceURL")) {
                _assertionConsumerServiceUrl = xmlElement.GetAttribute(
                    "AssertionConsumerServiceURL").Trim();
            }
            if (xmlElement.HasAttribute("AttributeConsumingServiceIndex")) {
                bool success = int.TryParse(xmlElement.GetAttribute(
                    "AttributeConsumingServiceIndex").Trim(),
                    out _attributeConsumingServiceIndex);
                if (!success) {
                    throw new SamlException(
                        SamlExceptionStatus.FailedToConvertIndexToInteger);
                }
            }
            if (xmlElement.HasAttribute("ProviderName")) {
                _providerName = xmlElement.GetAttribute("ProviderName").Trim();
            }
            // Each child element goes to the first type in this order whose IsValid matches.
            // Unmatched elements are ignored, and a repeated element replaces the earlier one.
            foreach (XmlNode xmlNode in xmlElement.ChildNodes) {
                if (xmlNode is XmlElement) {
                    XmlElement childXmlElement = (XmlElement)xmlNode;
                    if (Subject.IsValid(childXmlElement)) {
                        _subject = new Subject(childXmlElement);
                    }
                    else if (NameIdPolicy.IsValid(childXmlElement)) {
                        _nameIdPolicy = new NameIdPolicy(childXmlElement);
                    }
                    else if (Conditions.IsValid(childXmlElement)) {
                        _conditions = new Conditions(childXmlElement);
                    }
                    else if (RequestedAuthnContext.IsValid(childXmlElement)) {
                        _requestedAuthnContext = new RequestedAuthnContext(childXmlElement);
                    }
                    else if (Scoping.IsValid(childXmlElement)) {
                        _scoping = new Scoping(childXmlElement);
                    }
                }
            }
        }

        #endregion

        #region Signature methods

        /// <summary>
        /// Builds the XML once to get an owner document, caches it in _ownerDocument, and reuses it
        /// on later calls, so signing works on the same document each time.
        /// </summary>
        protected override SignedXml CreateSignedXml() {
            if (_ownerDocument == null) {
                XmlElement xmlElement = GetXml();
                _ownerDocument = xmlElement.OwnerDocument;
            }

            return new SignedXmlWithAgnosticId(_ownerDocument);
        }

        #endregion

        #region Methods

        public static bool IsValid(XmlElement xmlElement) {
            return xmlElement.LocalName.Equals("AuthnRequest") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
        }

        /// <summary>
        /// UpdateXml from the base type runs first, and the attributes and children below follow
        /// it. Children are appended in the order Subject, NameIdPolicy, Conditions,
        /// RequestedAuthnContext, Scoping, which is the sequence the SAML 2.0 schema gives for
        /// AuthnRequest, so reordering these blocks changes the output element order.
        /// </summary>
        public override XmlElement GetXml(XmlDocument xmlDocument) {
            XmlElement xmlElement = xmlDocument.CreateElement(
                "samlp", "AuthnRequest", "urn:oasis:names:tc:SAML:2.0:protocol");
            UpdateXml(xmlElement);
            // Written unconditionally, as literal lowercase booleans.
            xmlElement.SetAttribute("ForceAuthn", _forceAuthn ? "true" : "false");
            xmlElement.SetAttribute("IsPassive", _isPassive ? "true" : "false");
            if (!string.IsNullOrEmpty(_protocolBinding)) {
                xmlElement.SetAttribute("ProtocolBinding", _protocolBinding);
            }
            // A negative value means not set: the default -1 is skipped, while 0 is written as
            // "0".
            if (_assertionConsumerServiceIndex >= 0) {
                xmlElement.SetAttribute("AssertionConsumerServiceIndex",
                    _assertionConsumerServiceIndex.ToString());
            }
            if (!string.IsNullOrEmpty(_assertionConsumerServiceUrl)) {
                xmlElement.SetAttribute("AssertionConsumerServiceURL",
                    _assertionConsumerServiceUrl);
            }
            if (_attributeConsumingServiceIndex >= 0) {
                xmlElement.SetAttribute("AttributeConsumingServiceIndex",
                    _attributeConsumingServiceIndex.ToString());
            }
            if (!string.IsNullOrEmpty(_providerName)) {
                xmlElement.SetAttribute("ProviderName", _providerName);
            }
            if (_subject != null) {
                xmlElement.AppendChild(_subject.GetXml(xmlDocument));
            }
            if (_nameIdPolicy != null) {
                xmlElement.AppendChild(_nameIdPolicy.GetXml(xmlDocument));
            }
            if (_conditions != null) {
                xmlElement.AppendChild(_conditions.GetXml(xmlDocument));
            }
            if (_requestedAuthnContext != null) {
                xmlElement.AppendChild(_requestedAuthnContext.GetXml(xmlDocument));
            }
            if (_scoping != null) {
                xmlElement.AppendChild(_scoping.GetXml(xmlDocument));
            }

            return xmlElement;
        }

        #endregion

        #region Properties

        public int AssertionConsumerServiceIndex {
            get { return _assertionConsumerServiceIndex; }
            set { _assertionConsumerServiceIndex = value; }
        }

        public string AssertionConsumerServiceUrl {
            get { return _assertionConsumerServiceUrl; }
            set { _assertionConsumerServiceUrl = value; }
        }

        public int AttributeConsumingServiceIndex {
            get { return _attributeConsumingServiceIndex; }
            set { _attributeConsumingServiceIndex = value; }
        }

        public Conditions Conditions {
            get { return _conditions; }
            set { _conditions = value; }
        }

        public bool ForceAuthn {
            get { return _forceAuthn; }
            set { _forceAuthn = value; }
        }

        public bool IsPassive {
            get { return _isPassive; }
            set { _isPassive = value; }
        }

        public NameIdPolicy NameIdPolicy {
            get { return _nameIdPolicy; }
            set { _nameIdPolicy = value; }
        }

        public string ProtocolBinding {
            get { return _protocolBinding; }
            set { _protocolBinding = value; }
        }

        public string ProviderName {
            get { return _providerName; }
            set { _providerName = value; }
        }

        public RequestedAuthnContext RequestedAuthnContext {
            get { return _requestedAuthnContext; }
            set { _requestedAuthnContext = value; }
        }

        public Scoping Scoping {
            get { return _scoping; }
            set { _scoping = value; }
        }

        public Subject Subject {
            get { return _subject; }
            set { _subject = value; }
        }

        #endregion

        #region Send AuthnRequest methods

        /// <summary>
        /// Will produce an redirect URL to identity provider.
        /// </summary>
        /// <param name="httpResponse">
        /// The context of the web server.
        /// </param>
        /// <param name="baseUrl">
        /// Base url for SSO.
        /// </param>
        /// <param name="key">
        /// Key that corresponds to signature element.
        /// Will be passed on to signature.
        /// </param>
        /// <param name="signatureAlgorithm">
        /// Signature algorithm.
        /// </param>
        public void Redirect(
            HttpResponse httpResponse, string baseUrl, string relayState,
            AsymmetricAlgorithm key, string signatureAlgorithm) {
            // The helper receives the serialized request, the relay state, the key and the
            // algorithm, and returns query name/value pairs. UriUtil.Build joins those pairs onto
            // baseUrl before HttpResponse.Redirect sends the client there.
            NameValueCollection nameValues = RedirectBindingUtil.RedirectUrl(
               "SAMLRequest", GetXml(), relayState, key, signatureAlgorithm);
            string uri = UriUtil.Build(baseUrl, nameValues);
            httpResponse.Redirect(uri);
        }

        /// <summary>
        /// Will produce an redirect URL to identity provider
        /// This is an overload of the Redirect method
        /// that passes no signature algorithm.
        /// </summary>
        /// <param name="httpResponse">
        /// The context of the web server.
        /// </param>
        /// <param name="baseUrl">
        /// Base url for SSO.
        /// </param>
        /// <param name="key">
        /// Key that corresponds to signature element.
        /// Will be passed on to signature.
        /// </param>
        public void Redirect(
            HttpResponse httpResponse, string baseUrl, string relayState,
            AsymmetricAlgorithm key) {
            // Builds the URL exactly as the five-argument Redirect does; what a null algorithm
            // leads to is decided inside RedirectBindingUtil.
            NameValueCollection nameValues = RedirectBindingUtil.RedirectUrl(
                "SAMLRequest", GetXml(), relayState, key, null);
            string uri = UriUtil.Build(baseUrl, nameValues);
            httpResponse.Redirect(uri);
        }

        /// <summary>
        /// Produces a string (containing html/script) that sends the 
        /// SAMLRequest to identity provider using a HTTP Post.
        /// </summary>
        public void SendHttpPost(
            HttpResponse httpResponse, string baseUrl, string relayState) {
                // The whole element is sent as base64 of its UTF-8 OuterXml, which is the form
                // CreateFromHttpPost decodes.
                XmlElement xmlElement = GetXml();
            HtmlPost formData = new HtmlPost {
                Url = baseUrl,
            };
            formData.Add("SAMLRequest",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(xmlElement.OuterXml)));
            // Only a null relay state is skipped; an empty string is still posted as an empty
            // RelayState field.
            if (relayState != null) {
                formData.Add("RelayState", relayState);
            }

            if (XTrace.HasListeners()) {
                XTrace.WriteLine("AuthnRequest, HTTP form data to send: " + formData);
            }

            // The form markup goes to the response output stream; no redirect or status change is
            // made here.
            formData.Write(httpResponse.OutputStream);
        }

        #endregion

        /// <summary>
        /// Serializes afresh on each call through GetXml(), so the text reflects the current
        /// property values.
        /// </summary>
        public override string ToString() {
            return GetXml().OuterXml;
        }
    }
}

/*
 * Exercises the SAML 2.0 protocol classes end to end without a server. A request is sent into the
 * response of one Web context, then rebuilt from a second Web context made from what was sent: the
 * redirect location for the redirect binding, or the auto-posting form for the POST binding;
 * queries are rebuilt from their own GetXml. Signing uses TestCertificate, whose key pair openssl
 * makes once on first use, and checks go against a public-only copy. Web gives System.Web a
 * request's verb, path, query, content type and body, and collects the written response.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using Quatezo.Saml;
using Quatezo.Saml2;
using Xunit;

namespace Quatezo.Tests
{
	// SAML 2.0 requests and queries, sent and received through System.Web's own HttpRequest and HttpResponse.
	public class Saml2ProtocolTests
	{
		/// <summary>
		/// The IdP's SSO endpoint; its path /sso is what the POST test expects the form to post to.
		/// </summary>
		internal const string Idp = "https://idp.test/sso";

		/// <summary>
		/// Fills subject, NameID policy, requested context and scoping, so the round trips compare
		/// a request with nested optional parts; ReceiversRefuseMissingOrForeignMessages also uses
		/// it as a message of the wrong kind.
		/// </summary>
		internal static AuthnRequest NewAuthnRequest()
		{
			var request = new AuthnRequest
			{
				Issuer = new Issuer("https://sp.test"),
				AssertionConsumerServiceUrl = "https://sp.test/acs",
				ProtocolBinding = SamlBindingUri.HttpPost,
				Subject = new Subject(new NameId("joe@sp.test", null, null, null, null)),
				NameIdPolicy = new NameIdPolicy("urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress", "https://sp.test", true),
				RequestedAuthnContext = new RequestedAuthnContext { Comparison = "minimum" },
				Scoping = new Scoping { ProxyCount = 1, IdpList = new IdpList() },
			};
			request.RequestedAuthnContext.AuthnContextClassRefs.Add(new AuthnContextClassRef("urn:oasis:names:tc:SAML:2.0:ac:classes:Password"));
			request.Scoping.IdpList.IdpEntries.Add(new IdpEntry("https://idp.test", "IdP", Idp));
			request.Scoping.RequesterIds.Add("https://sp.test");
			return request;
		}

		[Fact]
		public void AuthnRequestGoesByRedirectAndByPostAndComesBackSigned()
		{
			X509Certificate2 certificate = TestCertificate.Private;
			AuthnRequest request = NewAuthnRequest();
			// Taken before sending: the request received by redirect must equal this text, so the
			// redirect's signature stays out of the XML.
			string unsigned = request.ToString();

			Web sp = Web.Get("https://sp.test/login");
			// Signs with the private key under rsa-sha256 and sets the response's redirect
			// location; the relay state travels in the query.
			request.Redirect(sp.Context.Response, "https://idp.test/sso", "relay-1", certificate.PrivateKey, "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
			// A new GET to that location plays the IdP's side, and the public key is passed in
			// with it.
			AuthnRequest received = AuthnRequest.Create(Web.Get(sp.Context.Response.RedirectLocation).Context.Request, TestCertificate.Public.PublicKey.Key);
			Assert.StartsWith(Idp + "?SAMLRequest=", sp.Context.Response.RedirectLocation);
			Assert.Equal("relay-1", received.RelayState);
			Assert.Equal(unsigned, received.ToString());

			// Sign puts the signature into the request's XML, which the POST binding carries
			// whole.
			request.Sign(certificate);
			sp = Web.Get("https://sp.test/login");
			request.SendHttpPost(sp.Context.Response, Idp, "relay-2");
			// Output flushes the SP's response, an HTML form; PostForm sends its fields to its
			// action as a new request.
			Web idp = Web.PostForm(sp.Output());
			received = AuthnRequest.CreateFromHttpPost(idp.Context.Request);
			Assert.Equal("/sso", idp.Context.Request.Path);
			Assert.Equal("relay-2", received.RelayState);
			Assert.Equal(request.ToString(), received.ToString());
			// The signed XML came through unchanged, so the signature still validates against the
			// public certificate.
			Assert.True(received.Validate(TestCertificate.Public));
			Assert.Equal("urn:oasis:names:tc:SAML:2.0:ac:classes:Password", received.RequestedAuthnContext.AuthnContextClassRefs[0].Uri);
		}

		[Fact]
		public void QueriesRoundTripAndTheirSignaturesVerify()
		{
			var authnQuery = new AuthnQuery { Issuer = new Issuer("https://sp.test"), Subject = new Subject(new NameId("joe", null, null, null, null)), SessionIndex = "s1", RequestedAuthnContext = new RequestedAuthnContext() };
			authnQuery.RequestedAuthnContext.AuthnContextClassRefs.Add(new AuthnContextClassRef("urn:oasis:names:tc:SAML:2.0:ac:classes:Password"));
			var authzQuery = new AuthzDecisionQuery { Issuer = new Issuer("https://sp.test"), Subject = new Subject(new NameId("joe", null, null, null, null)), Resource = "https://sp.test/report" };
			authzQuery.Actions.Add(new Quatezo.Saml2.Action(Xml("<saml:Action xmlns:saml='urn:oasis:names:tc:SAML:2.0:assertion' Namespace='urn:oasis:names:tc:SAML:1.0:action:rwedc'>Read</saml:Action>")));

			// Each query is first copied unsigned and compared as XML, then signed and read back
			// from its signed XML before validating.
			foreach (RequestAbstractType query in new RequestAbstractType[] { authnQuery, authzQuery })
			{
				XmlElement xml = query.GetXml();
				// The constructor from XML is picked by the query's type, since each kind refuses
				// the other's element.
				RequestAbstractType copy = query is AuthnQuery ? new AuthnQuery(xml) : new AuthzDecisionQuery(xml);
				Assert.Equal(xml.OuterXml, copy.GetXml().OuterXml);
				// Both kinds are SubjectQuery, so the subject is read through the shared base.
				Assert.Equal("joe", ((SubjectQuery)copy).Subject.NameId.NameIdentifier);

				query.Sign(TestCertificate.Private);
				RequestAbstractType signed = query is AuthnQuery ? new AuthnQuery(query.GetXml()) : new AuthzDecisionQuery(query.GetXml());
				Assert.True(signed.Validate(TestCertificate.Public));
			}
			// After the loop both queries are signed; their own fields still read back from the
			// signed XML.
			Assert.Equal("s1", new AuthnQuery(authnQuery.GetXml()).SessionIndex);
			Assert.Equal("Read", new AuthzDecisionQuery(authzQuery.GetXml()).Actions[0].Value);
		}

		// A changed element of a signed query, or a different key, fails the check.
		[Fact]
		public void TamperedQueryOrOtherKeyFailsTheSignature()
		{
			var query = new AuthnQuery { Issuer = new Issuer("https://sp.test"), Subject = new Subject(new NameId("joe", null, null, null, null)) };
			query.Sign(TestCertificate.Private);
			XmlElement xml = query.GetXml();
			Assert.True(new AuthnQuery(xml).Validate(TestCertificate.Public));
			// A fresh RSA key pair, not the one that signed, must not validate.
			using (var other = System.Security.Cryptography.RSA.Create())
			{
				Assert.False(new AuthnQuery(xml).Validate(other));
			}
			((XmlElement)xml.GetElementsByTagName("NameID", "urn:oasis:names:tc:SAML:2.0:assertion")[0]).InnerText = "eve";
			Assert.False(new AuthnQuery(xml).Validate(TestCertificate.Public));
		}

		// Messages that are missing or of another kind are refused with a SamlException.
		[Fact]
		public void ReceiversRefuseMissingOrForeignMessages()
		{
			// A form without a SAMLRequest field.
			Assert.Throws<SamlException>(() => AuthnRequest.CreateFromHttpPost(Web.Post(Idp, "application/x-www-form-urlencoded", "RelayState=x").Context.Request));
			// The field decodes to "%%", which is not base64, so no message can be read.
			Assert.Throws<SamlException>(() => AuthnRequest.CreateFromHttpPost(Web.Post(Idp, "application/x-www-form-urlencoded", "SAMLRequest=%25%25").Context.Request));
			// A redirect query without SAMLRequest; the key is null as there is nothing to check.
			Assert.Throws<SamlException>(() => AuthnRequest.Create(Web.Get(Idp + "?RelayState=x").Context.Request, null));
			// An AuthnRequest element is not an AuthnQuery, and neither query kind is the other.
			Assert.Throws<SamlException>(() => new AuthnQuery(NewAuthnRequest().GetXml()));
			Assert.Throws<SamlException>(() => new AuthnQuery(new AuthzDecisionQuery().GetXml()));
			Assert.Throws<SamlException>(() => new AuthzDecisionQuery(new AuthnQuery().GetXml()));
			// A text/xml body that is not a SOAP envelope.
			Assert.Throws<SamlException>(() => ArtifactResolve.Create(Web.Post(Idp, "text/xml", "<not-soap/>").Context.Request));
			// SoapEnvelope hands over the AuthnRequest inside the body, which ArtifactResolve
			// refuses as the wrong element.
			Assert.Throws<SamlException>(() => new ArtifactResolve(SoapEnvelope(NewAuthnRequest().ToString())));
		}

		[Fact]
		public void IdentifierGeneratorsGiveDistinctXmlIds()
		{
			foreach (ISamlIdentifierGenerator generator in new ISamlIdentifierGenerator[] { new RandomIdentifierGenerator(), new SecureIdentifierGenerator() })
			{
				// One identifier from each overload, so both forms are checked.
				string first = generator.Generate(), second = generator.Generate(20);
				// VerifyNCName throws unless the text can serve as an XML ID, such as the ID
				// attribute of a message.
				XmlConvert.VerifyNCName(first);
				XmlConvert.VerifyNCName(second);
				// The leading underscore keeps an identifier from starting with a digit, which an
				// NCName may not.
				Assert.StartsWith("_", first);
				Assert.NotEqual(first, second);
			}
			// The random generator's default identifier is 33 characters long, underscore
			// included.
			Assert.Equal(33, new RandomIdentifierGenerator().Generate().Length);
		}

		internal static XmlElement Xml(string xml)
		{
			// PreserveWhitespace keeps text nodes as written, so an element parsed here serializes
			// back to the same characters.
			var document = new XmlDocument { PreserveWhitespace = true };
			document.LoadXml(xml);
			return document.DocumentElement;
		}

		private static XmlElement SoapEnvelope(string message)
		{
			// Envelope's FirstChild is Body and Body's FirstChild the message; the built text has
			// no white space, so no text node comes first.
			return Xml("<s:Envelope xmlns:s='http://schemas.xmlsoap.org/soap/envelope/'><s:Body>" + message + "</s:Body></s:Envelope>").FirstChild.FirstChild as XmlElement;
		}
	}

	// An RSA certificate with its key, made by openssl at test time and exported as legacy PKCS#12 for Mono.
	internal static class TestCertificate
	{
		/// <summary>
		/// Lazy makes the key pair once, on first use, and the same one serves every test in the
		/// run.
		/// </summary>
		private static readonly Lazy<X509Certificate2> Made = new Lazy<X509Certificate2>(Make);

		public static X509Certificate2 Private { get { return Made.Value; } }

		/// <summary>
		/// A new certificate from the DER bytes alone, without the private key; each call returns a
		/// separate object.
		/// </summary>
		public static X509Certificate2 Public { get { return new X509Certificate2(Made.Value.RawData); } }

		private static X509Certificate2 Make()
		{
			// Mono loses a private key whose private exponent is shorter than the modulus when it reads it back from
			// a PKCS#12 it exported (the demos' signing tests do so): such a key is made again.
			while (true)
			{
				// Each attempt gets a fresh, uniquely named folder, so openssl's output files
				// never clash.
				string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "saml-" + Guid.NewGuid().ToString("N"))).FullName;
				// A self-signed 2048-bit RSA certificate with an unencrypted key (-nodes).
				Run("req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=saml-test -keyout key.pem -out cert.pem", dir);
				// -legacy writes the PKCS#12 with the older algorithms, protected by the password
				// read back below.
				Run("pkcs12 -export -legacy -in cert.pem -inkey key.pem -out key.pfx -passout pass:password", dir);
				// Exportable lets ExportParameters(true) below read the private exponent.
				var certificate = new X509Certificate2(Path.Combine(dir, "key.pfx"), "password", X509KeyStorageFlags.Exportable);
				// D is exported at the modulus length, so a leading zero byte marks a private
				// exponent shorter than the modulus.
				if (((RSA)certificate.PrivateKey).ExportParameters(true).D[0] != 0)
					return certificate;
			}
		}

		private static void Run(string arguments, string dir)
		{
			using (Process process = Process.Start(new ProcessStartInfo("openssl", arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }))
			{
				// Standard error is read to its end before WaitForExit, so a full pipe cannot
				// stall openssl.
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				// A failing command fails the test with openssl's error text as the message.
				Assert.True(process.ExitCode == 0, error);
			}
		}
	}

	// A System.Web HttpContext over a worker request that holds the test's URL and body and keeps the response's output.
	internal class Web : SimpleWorkerRequest
	{
		private readonly byte[] _body;
		private readonly string _contentType;
		private readonly StringWriter _output;
		public readonly HttpContext Context;

		/// <summary>
		/// Only the URL's path, without its leading slash, and its query, without '?', reach the
		/// worker request; the host is not used. The application is rooted at "/" in the temp
		/// folder.
		/// </summary>
		private Web(Uri url, string contentType, byte[] body, StringWriter output)
			: base("/", Path.GetTempPath(), url.AbsolutePath.TrimStart('/'), url.Query.TrimStart('?'), output)
		{
			_contentType = contentType;
			_body = body;
			_output = output;
			// The context is made last, once the body and content type it will ask for are set.
			Context = new HttpContext(this);
		}

		/// <summary>
		/// No body, so GetHttpVerbName reports GET.
		/// </summary>
		public static Web Get(string url) { return new Web(new Uri(url), null, null, new StringWriter()); }

		public static Web Post(string url, string contentType, string body) { return new Web(new Uri(url), contentType, Encoding.UTF8.GetBytes(body), new StringWriter()); }

		// Posts an auto-submitting HTML form as a browser would: its hidden fields, URL-encoded, to its action.
		public static Web PostForm(string html)
		{
			var body = new StringBuilder();
			// Only hidden inputs written in exactly this form are found.
			foreach (Match field in Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]*)\" value=\"([^\"]*)\"/>"))
			{
				// Values are HTML-decoded as a browser would, then URL-encoded and joined with '&'
				// in page order: value="a&amp;b" becomes name=a%26b.
				body.Append(body.Length == 0 ? "" : "&").Append(field.Groups[1].Value).Append('=').Append(HttpUtility.UrlEncode(HttpUtility.HtmlDecode(field.Groups[2].Value)));
			}
			// The action is HTML-decoded too; with no matching form it is empty.
			string action = HttpUtility.HtmlDecode(Regex.Match(html, "<form method=\"post\" action=\"([^\"]*)\">").Groups[1].Value);
			return Post(action, "application/x-www-form-urlencoded", body.ToString());
		}

		public string Output()
		{
			// Flush moves the buffered response into the writer before it is read.
			Context.Response.Flush();
			return _output.ToString();
		}

		public override string GetHttpVerbName() { return _body == null ? "GET" : "POST"; }

		public override string GetKnownRequestHeader(int index)
		{
			if (index == HeaderContentType) return _contentType;
			// Content length is the body's byte count, so HttpRequest knows how much of the
			// preloaded body to read; other headers, and this one for a GET, come from the base.
			return index == HeaderContentLength && _body != null ? _body.Length.ToString() : base.GetKnownRequestHeader(index);
		}

		public override byte[] GetPreloadedEntityBody() { return _body; }

		/// <summary>
		/// The whole body is given by GetPreloadedEntityBody, so HttpRequest never asks for more.
		/// </summary>
		public override bool IsEntireEntityBodyIsPreloaded() { return true; }
	}
}

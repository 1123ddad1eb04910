/*
 * SignedAssertion builds and signs an assertion with the private key from the shipped Pkey.pfx,
 * and SignedResponse wraps such an assertion in a signed Success response. Each test turns the
 * output into XML and parses it back. It then checks that signatures verify and that decryption
 * works only with the right key and method. The remaining tests check that KeyInfo lookup stays
 * inside the given element and that parsing keeps the parts it was given.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Quatezo.Saml;
using Quatezo.Saml2;
using Xunit;

namespace Quatezo.Tests
{
	// The signing, encryption and parsing rules the Saml2Demo tabs rest on, with the demo's shipped Pkey.pfx.
	public class Saml2AssertionTests
	{
		/// <summary>
		/// Loaded from the build output folder, so the Data folder has to be copied there. It
		/// carries the private key used both for signing and for decryption.
		/// </summary>
		private static readonly X509Certificate2 Cert = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data/Saml2Assertion/Pkey.pfx"), "password");
		/// <summary>
		/// A freshly generated key with no certificate behind it, used as the wrong key in the
		/// negative checks.
		/// </summary>
		private static readonly RSA OtherKey = new RSACryptoServiceProvider(1024);

		private static Assertion SignedAssertion()
		{
			var assertion = new Assertion { Issuer = new Issuer("http://idp.example.org") };
			assertion.Conditions = new Conditions(TimeSpan.FromHours(1));
			assertion.SetAttributeValue("FirstName", "xs:string", "Alex");
			// The assertion is signed before SignedResponse adds it to a response, so it carries a
			// signature of its own that can be checked apart from the response's.
			assertion.Sign(Cert);
			return assertion;
		}

		private static XmlElement SignedResponse()
		{
			var response = new Response { Issuer = new Issuer("http://idp.example.org"), Status = new Status("urn:oasis:names:tc:SAML:2.0:status:Success", null) };
			response.Assertions.Add(SignedAssertion());
			response.Sign(Cert);
			return response.GetXml();
		}

		[Fact]
		public void SignedResponseAndItsAssertionVerifyOnlyUntamperedAndWithTheSignersKey()
		{
			XmlElement xml = SignedResponse();
			var response = new Response(xml);
			Assert.True(response.Validate());
			// A certificate built from RawData alone has no private key, which shows that
			// verification needs only the public part.
			Assert.True(response.Validate(new X509Certificate2(Cert.RawData)));
			Assert.False(response.Validate(OtherKey));
			Assert.True(response.GetAssertions()[0].Validate());
			Assert.True(response.IsSuccess());

			var value = (XmlElement)xml.GetElementsByTagName("saml:AttributeValue")[0];
			// Changing an attribute value inside the signed assertion must break both the
			// response's signature and the assertion's own signature.
			value.InnerText = "Eve";
			response = new Response(xml);
			Assert.False(response.Validate());
			Assert.False(response.GetAssertions()[0].Validate(Cert));
		}

		[Fact]
		public void EncryptedAssertionDecryptsOnlyWithTheRightKeyAndMethod()
		{
			var encrypted = new EncryptedAssertion(SignedAssertion(), Cert, new EncryptionMethod(EncryptedXml.XmlEncAES128Url));
			var parsed = new EncryptedAssertion(encrypted.GetXml());
			Assertion assertion = parsed.Decrypt(Cert.PrivateKey, null);
			Assert.True(assertion.Validate());
			Assert.Equal("Alex", assertion.GetAttributeValue("FirstName"));
			Assert.Equal(Cert.Thumbprint, EncryptedElementType.GetCertificate(encrypted.GetXml()).Thumbprint);
			Assert.Throws<SamlException>(() => parsed.Decrypt(OtherKey, null));
			// A method that disagrees with the AES-128 that was used to encrypt must make
			// decryption fail with SamlException.
			Assert.Throws<SamlException>(() => parsed.DecryptToXmlElement(Cert.PrivateKey, new EncryptionMethod(EncryptedXml.XmlEncAES256Url)));

			// An RSA-OAEP key beside the data, not in its key info, is unwrapped with OAEP.
			XmlElement data = SamlUtility.EncryptXmlUsingCertificate(SignedAssertion().GetXml(), Cert,
				new EncryptionMethod(EncryptedXml.XmlEncRSAOAEPUrl), new EncryptionMethod(EncryptedXml.XmlEncAES128Url));
			encrypted.EncryptedData = data;
			// The XPath searches the whole document for EncryptedKey elements at any depth,
			// whatever their namespace prefix.
			encrypted.EncryptedKeys = data.SelectNodes("//*[local-name(.) = 'EncryptedKey']");
			Assert.Equal("Alex", encrypted.Decrypt(Cert.PrivateKey, null).GetAttributeValue("FirstName"));
		}

		[Fact]
		public void KeyInfoAndCertificateAreTheElementsOwnNotAnEarlierOnes()
		{
			var document = new XmlDocument();
			// An earlier KeyInfo outside x holds the name "other" and an empty certificate, while
			// x's own signature holds "own" and the real certificate. The lookup must return the
			// second one, not the first in document order.
			document.LoadXml("<root xmlns:ds='http://www.w3.org/2000/09/xmldsig#'><ds:KeyInfo><ds:KeyName>other</ds:KeyName><ds:X509Data><ds:X509Certificate/></ds:X509Data></ds:KeyInfo>"
				+ "<x><ds:Signature><ds:KeyInfo><ds:KeyName>own</ds:KeyName><ds:X509Data><ds:X509Certificate>" + Convert.ToBase64String(Cert.RawData)
				+ "</ds:X509Certificate></ds:X509Data></ds:KeyInfo></ds:Signature></x></root>");
			XmlElement x = document.DocumentElement["x"];
			Assert.Equal("own", EncryptedElementType.GetKeyInfo(x).OfType<KeyInfoName>().Single().Value);
			Assert.Equal(Cert.Thumbprint, EncryptedElementType.GetCertificate(x).Thumbprint);
		}

		[Fact]
		public void SignatureOfAParsedMessageGoesAfterItsIssuerAndVerifiesFromTheFile()
		{
			// PreserveWhitespace keeps the text that gets signed the same after saving and loading
			// again.
			var document = new XmlDocument { PreserveWhitespace = true };
			document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data/Saml2Sign/UnsignedSamlResponse.xml"));
			XmlElement root = document.DocumentElement;
			var message = new ProtocolMessage(root);
			message.Sign(Cert);
			message.ExportSignature(root);
			Assert.Equal("Signature", root["Issuer", "urn:oasis:names:tc:SAML:2.0:assertion"].NextSibling.LocalName);

			// The round trip through a file shows that the exported signature still verifies once
			// the XML is serialized and parsed again.
			string file = Path.GetTempFileName();
			document.Save(file);
			var reloaded = new XmlDocument { PreserveWhitespace = true };
			reloaded.Load(file);
			File.Delete(file);
			Assert.True(new ProtocolMessage(reloaded.DocumentElement).Validate(new X509Certificate2(Cert.RawData)));
		}

		[Fact]
		public void ParsedAssertionKeepsItsPartsAdviceIncludedAndWritesAuthnInstantOnlyWhenSet()
		{
			XmlElement xml = SignedAssertion().GetXml();
			// The Advice element is added after signing, and the test checks only that parsing and
			// GetXml keep it.
			xml.AppendChild(xml.OwnerDocument.CreateElement("saml", "Advice", "urn:oasis:names:tc:SAML:2.0:assertion"));
			var assertion = new Assertion(xml);
			Assert.NotNull(assertion.GetXml()["Advice", "urn:oasis:names:tc:SAML:2.0:assertion"]);
			Assert.True(assertion.Conditions.IsWithinTimePeriod());
			Assert.Equal("http://idp.example.org", assertion.Issuer.NameIdentifier);
			Assert.Equal("xs:string", assertion.GetAttributes("FirstName")[0].Values[0].XsiType);

			var document = new XmlDocument();
			document.LoadXml("<saml:AuthnStatement xmlns:saml='urn:oasis:names:tc:SAML:2.0:assertion'/>");
			// A statement parsed without AuthnInstant must not gain that attribute when it is
			// written out.
			Assert.False(new AuthnStatement(document.DocumentElement).GetXml().HasAttribute("AuthnInstant"));
		}
	}
}

/*
 * Exercises the SAML 1.x object model directly, without the form. It covers Conditions time
 * windows, Status codes read as qualified names, Request queries round-tripped through GetXml, and
 * signing and validation of assertions and responses. Elements are built from literal XML with the
 * two prefixes declared in NS, or loaded from the demo's shipped Data files. Signing uses the
 * shared test certificate's private key, and checks use its public one.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Quatezo.Saml;
using Quatezo.Saml1;
using Xunit;

namespace Quatezo.Tests
{
	// The rules the Saml1Demo jobs rest on: time windows, status codes, the queries of a request, and signatures found by
	// AssertionID/RequestID/ResponseID.
	public class Saml1Tests
	{
		/// <summary>
		/// Declares the saml and samlp prefixes on the root of each literal element so the prefixed
		/// child names resolve.
		/// </summary>
		private const string NS = "xmlns:saml=\"urn:oasis:names:tc:SAML:1.0:assertion\" xmlns:samlp=\"urn:oasis:names:tc:SAML:1.0:protocol\"";

		private static XmlElement Element(string xml)
		{
			// PreserveWhitespace keeps whitespace text nodes as written instead of dropping them
			// on load.
			var document = new XmlDocument { PreserveWhitespace = true };
			document.LoadXml(xml);
			return document.DocumentElement;
		}

		[Fact]
		public void ConditionsHoldOnlyInsideTheirWindow()
		{
			// Bounds five minutes either side of now, written as UTC xs:dateTime strings.
			string past = XmlConvert.ToString(DateTime.UtcNow.AddMinutes(-5), XmlDateTimeSerializationMode.Utc);
			string future = XmlConvert.ToString(DateTime.UtcNow.AddMinutes(5), XmlDateTimeSerializationMode.Utc);
			Assert.True(new Conditions(Element("<saml:Conditions " + NS + " NotBefore=\"" + past + "\" NotOnOrAfter=\"" + future + "\" />")).IsWithin());
			// With neither bound present, the window is open on both sides.
			Assert.True(new Conditions(Element("<saml:Conditions " + NS + " />")).IsWithin());
			Assert.False(new Conditions(Element("<saml:Conditions " + NS + " NotBefore=\"" + future + "\" />")).IsWithin());
			// NotOnOrAfter in the past means the window has already closed.
			Assert.False(new Conditions(Element("<saml:Conditions " + NS + " NotOnOrAfter=\"" + past + "\" />")).IsWithin());
			// Conditions built from a one-minute span are written with GetXml and parsed back, so
			// the written bounds must enclose now.
			Assert.True(new Conditions(new Conditions(TimeSpan.FromMinutes(1)).GetXml()).IsWithin());
		}

		[Fact]
		public void TheStatusCodeIsAQNameOfTheProtocolNamespace()
		{
			XmlElement written = new Status("Success").GetXml();
			// The code is written as a qualified name with the samlp prefix, not as the bare local
			// name.
			Assert.Equal("samlp:Success", ((XmlElement)written.FirstChild).GetAttribute("Value"));
			Assert.True(new Status(written).IsSuccess());
			// Any prefix bound to the protocol namespace counts as success.
			Assert.True(new Status(Element("<p:Status xmlns:p=\"urn:oasis:names:tc:SAML:1.0:protocol\"><p:StatusCode Value=\"p:Success\" /></p:Status>")).IsSuccess());
			Assert.False(new Status(Element("<samlp:Status " + NS + "><samlp:StatusCode Value=\"samlp:Requester\" /></samlp:Status>")).IsSuccess());
			// Here samlp is bound to another namespace, so samlp:Success resolves outside the
			// protocol namespace: the value is resolved against the in-scope namespaces, not
			// compared as text.
			Assert.False(new Status(Element("<p:Status xmlns:p=\"urn:oasis:names:tc:SAML:1.0:protocol\" xmlns:samlp=\"urn:other\"><p:StatusCode Value=\"samlp:Success\" /></p:Status>")).IsSuccess());
		}

		[Fact]
		public void ARequestReadsEachKindOfQueryAndWritesItBack()
		{
			const string subject = "<saml:Subject><saml:NameIdentifier>uid=a</saml:NameIdentifier></saml:Subject>";
			string[] queries =
			{
				"<samlp:AuthenticationQuery AuthenticationMethod=\"urn:oasis:names:tc:SAML:1.0:am:password\">" + subject + "</samlp:AuthenticationQuery>",
				"<samlp:AttributeQuery Resource=\"urn:r\">" + subject + "<saml:AttributeDesignator AttributeName=\"mail\" AttributeNamespace=\"urn:n\" /></samlp:AttributeQuery>",
				"<samlp:AuthorizationDecisionQuery Resource=\"urn:r\">" + subject + "<saml:Action>Read</saml:Action></samlp:AuthorizationDecisionQuery>",
				"<saml:AssertionIDReference> _a1 </saml:AssertionIDReference><saml:AssertionIDReference>_a2</saml:AssertionIDReference>",
			};
			foreach (string query in queries)
			{
				var request = new Request(Element("<samlp:Request " + NS + " RequestID=\"_r\" MajorVersion=\"1\" MinorVersion=\"1\" IssueInstant=\"2026-12-01T10:00:00Z\">" + query + "</samlp:Request>"));
				// Parsing what GetXml wrote must give the same id and the same query types in the
				// same order.
				var again = new Request(request.GetXml());
				Assert.Equal("_r", again.Id);
				Assert.Equal(request.Queries.Select(q => q.GetType()), again.Queries.Select(q => q.GetType()));
				foreach (SamlObject q in again.Queries)
				{
					// Only subject queries carry a Subject; AssertionIdReference entries are
					// skipped.
					if (q is SubjectQuery)
						Assert.Equal("uid=a", ((SubjectQuery)q).Subject.NameIdentifier.Value);
				}
			}
			// This request has no version or IssueInstant attributes, and the authentication
			// method is still read back.
			Assert.Equal("urn:oasis:names:tc:SAML:1.0:am:password", ((AuthenticationQuery)new Request(Element("<samlp:Request " + NS + " RequestID=\"_r\">" + queries[0] + "</samlp:Request>")).Queries[0]).AuthenticationMethod);
			Assert.Equal(new[] { "_a1", "_a2" }, new Request(Element("<samlp:Request " + NS + " RequestID=\"_r\">" + queries[3] + "</samlp:Request>")).Queries.Cast<AssertionIdReference>().Select(r => r.Reference));
		}

		[Fact]
		public void AnAssertionInASignedResponseIsSignedAndCheckedByItsOwnId()
		{
			XmlElement response = DemoForm<Saml1Demo.Saml1Demo>.Load(Path.Combine(DemoForm<Saml1Demo.Saml1Demo>.Bin, "Data/SamlProtocol/UnsignedResponse.xml"));
			// GetElementsByTagName matches the prefixed name, so this finds the first
			// saml:Assertion inside the response.
			XmlElement inner = (XmlElement)response.GetElementsByTagName("saml:Assertion")[0];
			var assertion = new Assertion(inner);
			assertion.Sign(TestCertificate.Private);
			// The signature goes into the same element the response is parsed from next, so the
			// response signature made afterwards covers the already signed assertion.
			assertion.ExportSignature(inner);
			var signedResponse = new Response(response);
			signedResponse.Sign(TestCertificate.Private);
			signedResponse.ExportSignature(response);
			// The assertion's Signature is appended after its statement.
			Assert.Equal("AuthenticationStatement Signature", Saml1DemoTests.Children(inner));
			Assert.True(new Response(response).Validate(TestCertificate.Public));
			Assert.True(new Response(response).Assertions[0].Validate(TestCertificate.Public));
			Assert.True(signedResponse.Validate(TestCertificate.Public));

			// Checked, then signed again: one signature, and it checks.
			var again = new Response(response);
			Assert.True(again.Validate(TestCertificate.Public));
			again.Sign(TestCertificate.Private);
			again.ExportSignature(response);
			// After re-signing, the Signature still sits first, ahead of Status and Assertion.
			Assert.Equal("Signature Status Assertion", Saml1DemoTests.Children(response));
			Assert.True(new Response(response).Validate(TestCertificate.Public));

			// A change inside the assertion breaks both signatures.
			inner.SetAttribute("Issuer", "urn:other");
			Assert.False(new Response(response).Validate(TestCertificate.Public));
			Assert.False(new Assertion(inner).Validate(TestCertificate.Public));
		}

		[Fact]
		public void ANewAssertionSignedInCodeIsWrittenWithItsSignatureLast()
		{
			var assertion = new Assertion { Issuer = "urn:test" };
			assertion.Statements.Add(new AuthenticationStatement("urn:oasis:names:tc:SAML:1.0:am:password") { Subject = new Subject(new NameIdentifier(null, null, "uid=a"), null) });
			assertion.Sign(TestCertificate.Private);
			XmlElement written = assertion.GetXml();
			// Sign is called before GetXml, and the written element places the Signature after the
			// statement.
			Assert.Equal("AuthenticationStatement Signature", Saml1DemoTests.Children(written));
			// The parameterless Validate checks the written signature without a certificate being
			// passed in.
			Assert.True(new Assertion(written).Validate());
		}

		[Fact]
		public void AnUnsignedObjectCannotBeValidatedAndAnotherElementIsRefused()
		{
			XmlElement unsigned = DemoForm<Saml1Demo.Saml1Demo>.Load(Path.Combine(DemoForm<Saml1Demo.Saml1Demo>.Bin, "Data/SamlSign/UnsignedAssertion.xml"));
			// Validating an element with no Signature raises SamlException rather than returning
			// false.
			Assert.Throws<SamlException>(() => new Assertion(unsigned).Validate());
			// An assertion element given to the Request constructor is refused.
			Assert.Throws<SamlException>(() => new Request(unsigned));
			// The right local name in the SAML 2.0 assertion namespace is refused too, so the
			// namespace is checked, not just the name.
			Assert.Throws<SamlException>(() => new Assertion(Element("<saml:Assertion xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_x\" />")));
		}
	}
}

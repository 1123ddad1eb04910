/*
 * Drives the Saml1Demo form's click handlers through a DemoForm wrapper and checks the text they
 * print and the XML files they write. Each test instance gets its own form, which is disposed
 * after the test. Run fails on any error box, while tests that expect an error call the wrapper
 * directly and inspect its Errors. Written files are loaded again and parsed with the library's
 * Assertion, Request and Response types to check child order and signature checks against the test
 * certificate.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Quatezo.Saml1;
using Xunit;

namespace Quatezo.Tests
{
	// The Saml1Demo form's own click handlers, on a form shown under Xvfb, with its shipped Data folder and a
	// private settings store (XDG_CONFIG_HOME).
	public class Saml1DemoTests : IDisposable
	{
		private readonly DemoForm<Saml1Demo.Saml1Demo> _demo = new DemoForm<Saml1Demo.Saml1Demo>();

		// Calls the handler; an error box it opens fails the test with its text.
		private string Run(string handler)
		{
			string output = _demo.Run(handler);
			Assert.Empty(_demo.Errors);
			return output;
		}

		private static string Data(string file) => Path.Combine(DemoForm<Saml1Demo.Saml1Demo>.Bin, "Data", file);

		/// <summary>
		/// Joins the local names of an element's direct child elements with spaces, skipping text
		/// and comment nodes; Saml1Tests reuses it to check where a Signature was placed.
		/// </summary>
		internal static string Children(XmlElement element) => string.Join(" ", element.ChildNodes.OfType<XmlElement>().Select(e => e.LocalName));

		/// <summary>
		/// Counts occurrences by splitting: "a-b-c" split on "-" gives three pieces, so the count
		/// is 2.
		/// </summary>
		private static int Count(string text, string part) => text.Split(new[] { part }, StringSplitOptions.None).Length - 1;

		[Fact]
		public void AssertionTestBuildsRoundTripsAndProcessesAnAssertion()
		{
			string output = Run("btnTestAssertion_Click");
			Assert.Contains("Name identifier: uid=test,ou=People,dc=test,dc=com", output);
			// Carriage returns are removed so the three attribute lines match with plain newlines
			// whatever line ending the output uses.
			Assert.Contains("Attribute: email=alex.morgan@mail.example\nAttribute: FirstName=Alex\nAttribute: LastName=Morgan", output.Replace("\r", ""));
			Assert.DoesNotContain("Bad issuer", output);
			Assert.DoesNotContain("no longer valid", output);
		}

		[Fact]
		public void AssertionSignatureTestSignsSavesAndVerifiesThreeWays()
		{
			string output = Run("btnTestSignature_Click");
			// The handler verifies the same assertion three times, and each pass must print the
			// verified line.
			Assert.Equal(3, Count(output, "SAML assertion signature verified: True"));
			Assert.Contains("Completed", output);
			XmlElement saved = DemoForm<Saml1Demo.Saml1Demo>.Load(Data("SamlAssertion/SignedAssertion.xml"));
			// The saved assertion must carry its Signature as the last child, after the conditions
			// and statements.
			Assert.Equal("Conditions AuthenticationStatement AttributeStatement Signature", Children(saved));
		}

		[Fact]
		public void ProtocolTestRoundTripsARequestWithAType1ArtifactAndItsResponse()
		{
			string output = Run("btnTestProtocol_Click").Replace("\r", "");
			// Substring(20) skips the 20-character prefix "Request identifier: ", and Single
			// requires exactly one such line.
			string requestId = output.Split('\n').Single(l => l.StartsWith("Request identifier: ")).Substring(20);
			Assert.Contains("In response to: " + requestId + "\n", output);
			byte[] artifact = Convert.FromBase64String(output.Split('\n').Single(l => l.StartsWith("Assertion artifact: ")).Substring(20));
			// A SAML 1 type 1 artifact is 42 bytes: the type code 0x0001 in 2 bytes, a 20-byte
			// source ID (here the SHA-1 of the UTF-8 bytes of "test"), and a 20-byte assertion
			// handle.
			Assert.Equal(42, artifact.Length);
			Assert.Equal(new byte[] { 0, 1 }, artifact.Take(2));
			Assert.Equal(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes("test")), artifact.Skip(2).Take(20));
			Assert.DoesNotContain("Bad issuer", output);
			Assert.Contains("Completed", output);
		}

		[Fact]
		public void ProtocolSignatureTestSignsAndVerifiesTheRequestAndResponseFiles()
		{
			string output = Run("btnTestProtocolSignature_Click");
			Assert.Contains("SAML request signature verified: True", output);
			Assert.Contains("SAML response signature verified: True", output);
			Assert.Equal("RespondWith Signature AuthenticationQuery", Children(DemoForm<Saml1Demo.Saml1Demo>.Load(Data("SamlProtocol/SignedRequest.xml"))));
			Assert.Equal("Signature Status Assertion", Children(DemoForm<Saml1Demo.Saml1Demo>.Load(Data("SamlProtocol/SignedResponse.xml"))));
		}

		[Fact]
		public void SigningTabSignsEachKindWithTheChosenKeystoreAndPassword()
		{
			string keystore = Path.Combine(_demo.Dir, "key.pfx");
			// Exports the test certificate with its private key as a PFX protected by "secret",
			// which becomes the keystore the form opens.
			File.WriteAllBytes(keystore, TestCertificate.Private.Export(X509ContentType.Pfx, "secret"));
			_demo.Set("txtSignKeystore", keystore);
			_demo.Set("txtSignPassword", "secret");
			string[] files = { "SamlSign/UnsignedAssertion.xml", "SamlProtocol/UnsignedRequest.xml", "SamlProtocol/UnsignedResponse.xml" };
			// The loop index is both the combo box index and the index into files, and
			// SignableSamlObjectCheck maps 0, 1 and 2 to Assertion, Request and Response.
			for (int type = 0; type < 3; type++)
			{
				string output = Path.Combine(_demo.Dir, "out" + type + ".xml");
				_demo.Get<ComboBox>("cbxSignType").SelectedIndex = type;
				_demo.Set("txtSignFile", Data(files[type]));
				_demo.Set("txtSignOutput", output);
				Assert.Contains("Completed", Run("btnSign_Click"));
				XmlElement signed = DemoForm<Saml1Demo.Saml1Demo>.Load(output);
				SignableSamlObjectCheck(type, signed);
			}

			// A wrong password: the keystore does not open and nothing is written.
			_demo.Set("txtSignPassword", "wrong");
			_demo.Set("txtSignOutput", Path.Combine(_demo.Dir, "none.xml"));
			// Calls the wrapper directly, not Run, because an error box is expected here.
			_demo.Run("btnSign_Click");
			Assert.Single(_demo.Errors);
			Assert.False(File.Exists(Path.Combine(_demo.Dir, "none.xml")));
		}

		private static void SignableSamlObjectCheck(int type, XmlElement signed)
		{
			Quatezo.Saml.SignableSamlObject parsed = type == 0 ? new Assertion(signed) : type == 1 ? new Request(signed) : new Response(signed);
			Assert.True(parsed.Validate(TestCertificate.Public));
			// A signature that checks with the test certificate must fail with an unrelated
			// certificate from the shipped data.
			Assert.False(parsed.Validate(new X509Certificate2(Data("SamlVerify/selfcert.cer"))));
		}

		[Fact]
		public void VerifyingTabIsTrueForTheShippedFileAndFalseOnceItIsChanged()
		{
			Assert.Contains("Verified: True", Run("btnVerify_Click"));
			// Changes part of an attribute value in a copy of the shipped signed file so its
			// digest no longer matches; Write returns the path of the copy.
			string changed = _demo.Write("changed.xml", File.ReadAllText(Data("SamlVerify/SignedAssertion.xml")).Replace("alex.morgan@", "eve@"));
			_demo.Set("txtVerifyFile", changed);
			Assert.Contains("Verified: False", Run("btnVerify_Click"));

			// A certificate file that is not there: an error box, no verdict.
			_demo.Set("txtVerifyCert", Path.Combine(_demo.Dir, "missing.cer"));
			Assert.DoesNotContain("Verified", _demo.Run("btnVerify_Click"));
			Assert.Contains("doesn't exist", Assert.Single(_demo.Errors));
		}

		public void Dispose() => _demo.Dispose();
	}
}

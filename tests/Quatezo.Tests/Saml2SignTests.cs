/*
 * Signs and verifies SAML through the demo form's tabs and through the signing classes directly.
 * The tab tests write files into the form's folder, set a file box, run a click handler, and check
 * either the saved file with SignedXml or the verdict the tab prints. Key holds the private key
 * used for signing and Cert the matching public certificate, so anything signed with Key validates
 * against Cert. The other tests sign in-memory elements, read back where the signature landed, and
 * check Validate with no certificate, a foreign one and an unsigned message.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Quatezo.Saml;
using Quatezo.Saml2;
using Xunit;

namespace Quatezo.Tests
{
	// The Signing SAML and Verifying SAML tabs, and the rules of ProtocolMessage and MetadataMessage they rest on.
	public class Saml2SignTests : IDisposable
	{
		/// <summary>
		/// A fresh form per test, released by Dispose.
		/// </summary>
		private readonly Saml2DemoForm _demo = new Saml2DemoForm();
		private static readonly X509Certificate2 Key = new X509Certificate2(Path.Combine(Saml2DemoForm.Bin, "Data/Saml2Sign/Pkey.pfx"), "password");
		private static readonly X509Certificate2 Cert = new X509Certificate2(Path.Combine(Saml2DemoForm.Bin, "Data/Saml2Verify/selfcert.cer"));

		private static string Data(string file) => Path.Combine(Saml2DemoForm.Bin, "Data", file);

		// The shipped response's assertion, as a file of its own.
		private string AssertionFile()
		{
			// The first Assertion of the shipped response is cut out and written as a file of its
			// own.
			var assertion = (XmlElement)Saml2DemoForm.Load(Data("Saml2Sign/UnsignedSamlResponse.xml")).GetElementsByTagName("Assertion", "urn:oasis:names:tc:SAML:2.0:assertion")[0];
			return _demo.Write("assertion.xml", assertion.OuterXml);
		}

		private static XmlElement SignatureOf(XmlElement root)
		{
			// Only direct children count, so a signature inside a nested assertion is not taken as
			// the root's; null when there is none.
			foreach (XmlNode child in root.ChildNodes)
				if (child.LocalName == "Signature" && child.NamespaceURI == SignedXml.XmlDsigNamespaceUrl)
					return (XmlElement)child;
			return null;
		}

		[Fact]
		public void SigningTabSignsAnAssertionAProtocolMessageAndMetadata()
		{
			string[] inputs = { AssertionFile(), Data("Saml2Sign/UnsignedSamlResponse.xml"), Data("Saml2Metadata/Metadata.xml") };
			foreach (string input in inputs)
			{
				string output = Path.Combine(_demo.Dir, "signed-" + Path.GetFileName(input));
				_demo.Set("txtSignFile", input);
				_demo.Set("txtSignOutput", output);
				_demo.Run("btnSign_Click");
				Assert.Empty(_demo.Errors);

				// The saved file is the input with a signature over its root, checked here by SignedXml itself.
				XmlElement root = Saml2DemoForm.Load(output);
				var signedXml = new SignedXml(root.OwnerDocument);
				signedXml.LoadXml(SignatureOf(root));
				// The reference is '#' plus the root's ID, so the signature covers the whole root
				// element.
				Assert.Equal("#" + root.GetAttribute("ID"), ((Reference)signedXml.SignedInfo.References[0]).Uri);
				// With true, CheckSignature checks the signature against Cert's key only, not the
				// certificate chain.
				Assert.True(signedXml.CheckSignature(Cert, true));
				root.RemoveChild(SignatureOf(root));
				// With the signature removed the root equals the input, so signing changed nothing
				// else.
				Assert.Equal(Saml2DemoForm.Load(input).OuterXml, root.OuterXml);
			}
		}

		[Fact]
		public void VerifyingTabSaysTrueForSignedFilesAndFalseForAChangedOne()
		{
			// The metadata is signed in a copy, leaving the shipped file unsigned.
			string assertion = AssertionFile(), metadata = _demo.Write("metadata.xml", File.ReadAllText(Data("Saml2Metadata/Metadata.xml")));
			foreach (string file in new[] { assertion, metadata })
			{
				XmlElement root = Saml2DemoForm.Load(file);
				SignableSamlObject signable = file == assertion ? new Assertion(root) : new MetadataMessage(root);
				signable.Sign(Key);
				// ExportSignature writes the signature into root, which is then saved over the
				// file.
				signable.ExportSignature(root);
				root.OwnerDocument.Save(file);
			}
			// One changed name in the signed response is enough for its digest to differ.
			string changed = _demo.Write("changed.xml", File.ReadAllText(Data("Saml2Verify/SignedSamlResponse.xml")).Replace(">Alex<", ">Alan<"));

			foreach (string file in new[] { Data("Saml2Verify/SignedSamlResponse.xml"), assertion, metadata, changed })
			{
				_demo.Set("txtVerifyFile", file);
				string output = _demo.Run("btnVerify_Click");
				// The tab prints the bool, so the three untouched files give "Verified: True" and
				// the changed one "Verified: False".
				Assert.Contains("Verified: " + (file != changed), output);
			}
			Assert.Empty(_demo.Errors);
		}

		private static XmlElement Element(string xml)
		{
			var document = new XmlDocument { PreserveWhitespace = true };
			document.LoadXml(xml);
			return document.DocumentElement;
		}

		private static string SignedChildren(XmlElement root, SignableSamlObject message)
		{
			message.Sign(Key);
			message.ExportSignature(root);
			// The local names of root's children in order, joined by spaces, show where the
			// signature went.
			string names = "";
			foreach (XmlNode child in root.ChildNodes)
				names += child.LocalName + " ";
			return names.Trim();
		}

		[Fact]
		public void TheSignatureGoesWhereTheSchemaPutsItAndReplacesAnOldOne()
		{
			const string P = "xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\"";
			XmlElement request = Element("<samlp:LogoutRequest " + P + " ID=\"_r\"><saml:Issuer>i</saml:Issuer><saml:NameID>n</saml:NameID></samlp:LogoutRequest>");
			// In a request the signature follows Issuer.
			Assert.Equal("Issuer Signature NameID", SignedChildren(request, new ProtocolMessage(request)));
			XmlElement response = Element("<samlp:Response " + P + " ID=\"_s\"><samlp:Status /></samlp:Response>");
			// With no Issuer, the signature comes first in the Response.
			Assert.Equal("Signature Status", SignedChildren(response, new ProtocolMessage(response)));
			XmlElement metadata = Element("<md:EntitiesDescriptor xmlns:md=\"urn:oasis:names:tc:SAML:2.0:metadata\" ID=\"_m\"><md:Extensions /><md:EntityDescriptor entityID=\"e\" /></md:EntitiesDescriptor>");
			// Metadata places the signature before Extensions.
			Assert.Equal("Signature Extensions EntityDescriptor", SignedChildren(metadata, new MetadataMessage(metadata)));

			// Signed again, read from the signed element: one signature, and it checks.
			Assert.Equal("Issuer Signature NameID", SignedChildren(request, new ProtocolMessage(request)));
			Assert.True(new ProtocolMessage(request).Validate(Cert));
		}

		[Fact]
		public void ValidateUsesTheKeyInfoWithoutACertificateFailsForAnotherKeyAndRefusesAnUnsignedMessage()
		{
			XmlElement signed = Saml2DemoForm.Load(Data("Saml2Verify/SignedSamlResponse.xml"));
			// With no certificate given, the key is taken from the signature's KeyInfo.
			Assert.True(new ProtocolMessage(signed).Validate((X509Certificate2)null));
			Assert.False(new ProtocolMessage(signed).Validate(TestCertificate.Public));
			// An unsigned message throws instead of returning false.
			Assert.Throws<SamlException>(() => new MetadataMessage(Saml2DemoForm.Load(Data("Saml2Metadata/Metadata.xml"))).Validate(Cert));
		}

		public void Dispose() => _demo.Dispose();
	}
}

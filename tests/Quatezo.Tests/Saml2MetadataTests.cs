/*
 * Checks the Metadata tab of the SAML 2.0 demo form and the metadata descriptor classes behind it.
 * The tab test points the form's file box at the shipped metadata, at a multi-role
 * EntitiesDescriptor written to a file, and at two files with other roots, runs the read handler
 * each time, and compares the XML it printed, reparsed by Printed, with the file as Load gives it.
 * The class test builds descriptors from small in-memory elements, checks what GetXml writes for
 * endpoint and text children, and checks that a bad child or a wrong root throws SamlException.
 * Each test gets its own form, released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Quatezo.Saml;
using Quatezo.Saml2.Metadata;
using Xunit;

namespace Quatezo.Tests
{
	public class Saml2MetadataTests : IDisposable
	{
		/// <summary>
		/// Declaration of the metadata prefix, spliced into files and expected strings so they name
		/// md: the same way the classes write it.
		/// </summary>
		private const string Md = "xmlns:md=\"urn:oasis:names:tc:SAML:2.0:metadata\"";
		/// <summary>
		/// SOAP binding attribute shared by every endpoint in Entities; only the Location differs
		/// between them.
		/// </summary>
		private const string Soap = "Binding=\"urn:oasis:names:tc:SAML:2.0:bindings:SOAP\"";
		/// <summary>
		/// xUnit makes a new instance per test, so each test drives a fresh form.
		/// </summary>
		private readonly Saml2DemoForm _demo = new Saml2DemoForm();

		// Written as the classes write it, so the printed XML is the file without its indentation.
		private static readonly string Entities = "<md:EntitiesDescriptor " + Md + " xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" Name=\"urn:example:fed\" ID=\"_fed\">\n" +
			" <md:Extensions><x:Policy xmlns:x=\"urn:example:x\">open</x:Policy></md:Extensions>\n" +
			" <md:EntityDescriptor entityID=\"https://idp.example.org\">\n" +
			"  <md:IDPSSODescriptor protocolSupportEnumeration=\"urn:oasis:names:tc:SAML:2.0:protocol\">\n" +
			"   <md:KeyDescriptor use=\"signing\"><ds:KeyInfo xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\"><ds:KeyName>idp</ds:KeyName></ds:KeyInfo></md:KeyDescriptor>\n" +
			"   <md:ArtifactResolutionService " + Soap + " Location=\"https://idp.example.org/ars\" index=\"3\" isDefault=\"false\" />\n" +
			"   <md:SingleLogoutService " + Soap + " Location=\"https://idp.example.org/slo\" ResponseLocation=\"https://idp.example.org/slo2\" />\n" +
			"   <md:ManageNameIDService " + Soap + " Location=\"https://idp.example.org/mni\" />\n" +
			"   <md:NameIDFormat>urn:oasis:names:tc:SAML:2.0:nameid-format:persistent</md:NameIDFormat>\n" +
			"   <md:SingleSignOnService " + Soap + " Location=\"https://idp.example.org/sso\" />\n" +
			"   <md:NameIDMappingService " + Soap + " Location=\"https://idp.example.org/nim\" />\n" +
			"   <md:AssertionIDRequestService " + Soap + " Location=\"https://idp.example.org/aid\" />\n" +
			"   <md:AttributeProfile>urn:oasis:names:tc:SAML:2.0:profiles:attribute:basic</md:AttributeProfile>\n" +
			"   <saml:Attribute Name=\"mail\" />\n" +
			"  </md:IDPSSODescriptor>\n" +
			"  <md:AttributeAuthorityDescriptor protocolSupportEnumeration=\"p\"><md:AttributeService " + Soap + " Location=\"https://idp.example.org/at\" /></md:AttributeAuthorityDescriptor>\n" +
			"  <md:AuthnAuthorityDescriptor protocolSupportEnumeration=\"p\"><md:AuthnQueryService " + Soap + " Location=\"https://idp.example.org/aq\" /></md:AuthnAuthorityDescriptor>\n" +
			"  <md:PDPDescriptor protocolSupportEnumeration=\"p\"><md:AuthzService " + Soap + " Location=\"https://idp.example.org/az\" /></md:PDPDescriptor>\n" +
			"  <md:ContactPerson contactType=\"technical\"><md:EmailAddress>mailto:ops@idp.example.org</md:EmailAddress></md:ContactPerson>\n" +
			" </md:EntityDescriptor>\n" +
			" <md:EntitiesDescriptor Name=\"nested\"><md:EntityDescriptor entityID=\"https://sp.example.org\"><md:SPSSODescriptor protocolSupportEnumeration=\"p\">\n" +
			"  <md:AssertionConsumerService Binding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST\" Location=\"https://sp.example.org/acs\" index=\"1\" isDefault=\"true\" />\n" +
			"  <md:AttributeConsumingService index=\"0\"><md:ServiceName xml:lang=\"en\">Portal</md:ServiceName><md:ServiceDescription xml:lang=\"de\">Das Portal</md:ServiceDescription>" +
			"<md:RequestedAttribute Name=\"mail\" /></md:AttributeConsumingService>\n" +
			" </md:SPSSODescriptor></md:EntityDescriptor></md:EntitiesDescriptor>\n" +
			"</md:EntitiesDescriptor>\n";

		// The XML the tab printed, without the white space between elements.
		private static string Printed(string output)
		{
			var document = new XmlDocument();
			// Cuts from the first '<' to the last '>' inclusive, dropping the message text around
			// the XML: for "Reading...\n<a>\n</a>\nDone" this leaves "<a>\n</a>". LoadXml without
			// PreserveWhitespace then drops the white space between elements, so OuterXml has
			// none.
			document.LoadXml(output.Substring(output.IndexOf('<'), output.LastIndexOf('>') + 1 - output.IndexOf('<')));
			return document.DocumentElement.OuterXml;
		}

		[Fact]
		public void MetadataTabPrintsEntityAndEntitiesDescriptorsBackAndRefusesOtherRoots()
		{
			// The form starts with this shipped file in its box, so the first run, before any Set,
			// reads it.
			string shipped = Path.Combine(Saml2DemoForm.Bin, "Data/Saml2Metadata/Metadata.xml");
			string output = _demo.Run("btnMetadataRead_Click");
			Assert.Contains("Reading SAML entity descriptor metadata", output);
			// Both sides go through Load with false, so the print is compared with the file as
			// Load gives it.
			Assert.Equal(Saml2DemoForm.Load(shipped, false).OuterXml, Printed(output));

			// Write saves the text in the form's folder and returns the path that goes into the
			// file box.
			string entities = _demo.Write("entities.xml", Entities);
			_demo.Set("txtMetadataFile", entities);
			output = _demo.Run("btnMetadataRead_Click");
			// The nested EntitiesDescriptor, the extension element and every role of the IdP must
			// come back, since the whole OuterXml has to match.
			Assert.Contains("Reading SAML entities descriptor metadata", output);
			Assert.Equal(Saml2DemoForm.Load(entities, false).OuterXml, Printed(output));

			// An AffiliationDescriptor root is neither of the two roots the tab reads, so the run
			// prints no XML at all.
			_demo.Set("txtMetadataFile", _demo.Write("other.xml", "<md:AffiliationDescriptor " + Md + " affiliationOwnerID=\"x\" />"));
			Assert.DoesNotContain("<", _demo.Run("btnMetadataRead_Click"));
			_demo.Set("txtMetadataFile", Path.Combine(Saml2DemoForm.Bin, "Data/Saml2Sign/UnsignedSamlResponse.xml"));
			_demo.Run("btnMetadataRead_Click");
			// The SAML response is refused the same way; the two refusals leave two identical
			// errors, in the order of the runs.
			Assert.Equal(new[] { "Expecting entities descriptor or entity descriptor", "Expecting entities descriptor or entity descriptor" }, _demo.Errors);
		}

		/// <summary>
		/// Parses without PreserveWhitespace; the class test writes no white space between
		/// elements, so nothing is lost.
		/// </summary>
		private static XmlElement Element(string xml)
		{
			var document = new XmlDocument();
			document.LoadXml(xml);
			return document.DocumentElement;
		}

		[Fact]
		public void DescriptorChildrenAreReadByTheirClasses()
		{
			// Read and written by the endpoint and text classes: index and isDefault always written, the text
			// trimmed, the default namespace of the file written as md:.
			var entity = new EntityDescriptor(Element("<EntityDescriptor xmlns=\"urn:oasis:names:tc:SAML:2.0:metadata\" entityID=\"e\"><SPSSODescriptor>" +
				"<NameIDFormat> f </NameIDFormat><AssertionConsumerService Binding=\"b\" Location=\"l\" isDefault=\"1\" />" +
				"<AttributeConsumingService><ServiceName xml:lang=\"en\"> n </ServiceName></AttributeConsumingService></SPSSODescriptor></EntityDescriptor>"));
			// GetXml returns the entity, whose first child is the SPSSODescriptor; its children
			// come out in the order they were read.
			XmlElement role = (XmlElement)entity.GetXml().FirstChild;
			Assert.Equal("<md:NameIDFormat " + Md + ">f</md:NameIDFormat>", role.ChildNodes[0].OuterXml);
			// isDefault="1" is read as a boolean and written back as "true", and the missing index
			// comes out as "0".
			Assert.Equal("<md:AssertionConsumerService Binding=\"b\" Location=\"l\" index=\"0\" isDefault=\"true\" " + Md + " />", role.ChildNodes[1].OuterXml);
			// ChildNodes[2] is the AttributeConsumingService; its ServiceName keeps xml:lang and
			// loses the spaces around n.
			Assert.Equal("<md:ServiceName xml:lang=\"en\" " + Md + ">n</md:ServiceName>", role.ChildNodes[2].FirstChild.OuterXml);

			// A child the class refuses fails the whole file; an element of another kind is refused.
			var badIndex = Element("<md:EntitiesDescriptor " + Md + "><md:EntityDescriptor><md:IDPSSODescriptor><md:ArtifactResolutionService index=\"x\" />" +
				"</md:IDPSSODescriptor></md:EntityDescriptor></md:EntitiesDescriptor>");
			// index="x" is not a number, so the ArtifactResolutionService three levels down fails
			// and its exception reaches the EntitiesDescriptor constructor.
			Assert.Throws<SamlException>(() => new EntitiesDescriptor(badIndex));
			// EntityDescriptor refuses the same element because its root is an EntitiesDescriptor.
			Assert.Throws<SamlException>(() => new EntityDescriptor(badIndex));
			// The local name matches but the element has no metadata namespace, and that is
			// refused too.
			Assert.Throws<SamlException>(() => new EntitiesDescriptor(Element("<EntitiesDescriptor />")));
		}

		/// <summary>
		/// Releases the form made for this test.
		/// </summary>
		public void Dispose() => _demo.Dispose();
	}
}

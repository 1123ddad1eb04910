/*
 * Recognizes the six metadata role descriptor elements by local name in the metadata namespace and
 * reads them through the MetadataElement base. ReadChild maps each known endpoint, name ID format,
 * attribute profile and attribute consuming service child to its class. It returns null for
 * anything else, so the base keeps that child as XML. The tests run in a fixed order, and the
 * first one that matches decides the class.
 */
using System;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2.Metadata
{
    /// <summary>
    /// A role descriptor of an entity: md:RoleDescriptor, IDPSSODescriptor, SPSSODescriptor, AuthnAuthorityDescriptor,
    /// AttributeAuthorityDescriptor or PDPDescriptor. Its endpoints, name ID formats, attribute profiles and attribute
    /// consuming services are read into their classes; the rest (signature, extensions, key descriptors,
    /// organization, contact persons, attributes) is kept as XML.
    /// </summary>
    public class RoleDescriptor : MetadataElement
    {
        /// <summary>
        /// One array covers all six element names, so IsValid accepts a new role kind once its
        /// local name is added here. Array.IndexOf does an exact, case-sensitive match.
        /// </summary>
        private static readonly string[] RoleNames = { "RoleDescriptor", "IDPSSODescriptor", "SPSSODescriptor", "AuthnAuthorityDescriptor", "AttributeAuthorityDescriptor", "PDPDescriptor" };

        public RoleDescriptor(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlException("The XML is not a role descriptor.");
            }
            // Read must come after the check. It stores the element's name and attributes and
            // builds each child through ReadChild.
            Read(xmlElement);
        }

        public static bool IsValid(XmlElement xmlElement)
        {
            return Array.IndexOf(RoleNames, xmlElement.LocalName) >= 0 && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// The base Read calls this once per child element, in document order, so the parsed
        /// objects keep their place among the children kept as XML.
        /// </summary>
        protected override SamlObject ReadChild(XmlElement childElement)
        {
            if (SingleSignOnService.IsValid(childElement))
            {
                return new SingleSignOnService(childElement);
            }
            if (AssertionConsumerService.IsValid(childElement))
            {
                return new AssertionConsumerService(childElement);
            }
            if (ArtifactResolutionService.IsValid(childElement))
            {
                return new ArtifactResolutionService(childElement);
            }
            if (SingleLogoutService.IsValid(childElement))
            {
                return new SingleLogoutService(childElement);
            }
            if (ManageNameIdService.IsValid(childElement))
            {
                return new ManageNameIdService(childElement);
            }
            if (NameIdMappingService.IsValid(childElement))
            {
                return new NameIdMappingService(childElement);
            }
            if (AssertionIdRequestService.IsValid(childElement))
            {
                return new AssertionIdRequestService(childElement);
            }
            if (AttributeService.IsValid(childElement))
            {
                return new AttributeService(childElement);
            }
            if (AuthnQueryService.IsValid(childElement))
            {
                return new AuthnQueryService(childElement);
            }
            if (AuthzService.IsValid(childElement))
            {
                return new AuthzService(childElement);
            }
            if (NameIdFormat.IsValid(childElement))
            {
                return new NameIdFormat(childElement);
            }
            if (AttributeProfile.IsValid(childElement))
            {
                return new AttributeProfile(childElement);
            }
            if (AttributeConsumingService.IsValid(childElement))
            {
                return new AttributeConsumingService(childElement);
            }
            // A null here is not an error. It tells the base to store the child node itself and to
            // import it unchanged in GetXml.
            return null;
        }
    }
}

/*
 * Carries errors of the SAML classes, with a message given directly or looked up from a
 * SamlExceptionStatus. GetMessage turns a status into a message template. The params constructor
 * formats that template with its arguments and makes the first Exception among them the inner
 * exception through FindException. The other status constructor takes an explicit inner exception
 * and leaves the template unformatted.
 */
using System;

namespace Quatezo.Saml
{
    /// <summary>
    /// Error of the SAML classes.
    /// </summary>
    [Serializable]
    public class SamlException : Exception
    {
        public SamlException(string message)
            : base(message)
        {
        }

        public SamlException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The message of the status, formatted with the arguments; an exception among them becomes the inner
        /// exception.
        /// </summary>
        public SamlException(SamlExceptionStatus status, params object[] args)
            : base(string.Format(GetMessage(status), args ?? new object[0]), FindException(args))
        {
        }

        /// <summary>
        /// Here the template is not formatted, so a status whose template has {0} keeps the braces
        /// literally. For example, KeyTypeIsNotSupported gives "The key type {0} is not supported."
        /// </summary>
        public SamlException(Exception innerException, SamlExceptionStatus status)
            : base(GetMessage(status), innerException)
        {
        }

        /// <summary>
        /// Returns the first argument that is an Exception, by position: args { "RSA", e1, e2 }
        /// gives e1. Null args or no exception give null. The exception found is still a format
        /// argument, so it can also fill a placeholder.
        /// </summary>
        private static Exception FindException(object[] args)
        {
            if (args != null)
            {
                foreach (object arg in args)
                {
                    if (arg is Exception)
                    {
                        return (Exception)arg;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Listed statuses return a fixed template. In the params constructor, a template that
        /// needs more arguments than were passed makes string.Format throw FormatException while
        /// the exception is being built. With null args an empty array is used, so any placeholder
        /// throws.
        /// </summary>
        private static string GetMessage(SamlExceptionStatus status)
        {
            switch (status)
            {
                case SamlExceptionStatus.ArtifactEndPointIndexLengthIsInvalid:
                    return "The artifact endpoint index must be 2 bytes long.";
                case SamlExceptionStatus.ArtifactTypeCodeIsInvalid:
                    return "The artifact type code is invalid.";
                case SamlExceptionStatus.Type4ArtifactIsInvalid:
                    return "The type 0x0004 artifact is invalid.";
                case SamlExceptionStatus.Type4ArtifactIsTooShort:
                    return "The type 0x0004 artifact is too short.";
                case SamlExceptionStatus.FailedToReceiveArtifact:
                    return "Failed to receive the artifact.";
                case SamlExceptionStatus.QueryStringIsMissingSamlArt:
                    return "The query string is missing the SAMLart parameter.";
                case SamlExceptionStatus.SamlArtHiddenFieldIsMissing:
                    return "The form is missing the SAMLart hidden field.";
                case SamlExceptionStatus.EncryptedDataDoesNotContainAnyEncryptedKeyInfo:
                    return "The encrypted data doesn't contain any encrypted key info.";
                // (FailedToDecryptXml, ex) gives "Failed to decrypt the XML." with ex as the inner
                // exception, because string.Format ignores arguments the template doesn't use.
                case SamlExceptionStatus.FailedToDecryptXml:
                    return "Failed to decrypt the XML.";
                case SamlExceptionStatus.FailedToGenerateXmlSignature:
                    return "Failed to generate the XML signature.";
                case SamlExceptionStatus.FailedToVerifyTheXmlSignature:
                    return "Failed to verify the XML signature.";
                // Needs two arguments: (InvalidSymmetricKeySize, 128, "AES") gives "The symmetric
                // key size 128 is invalid for AES."
                case SamlExceptionStatus.InvalidSymmetricKeySize:
                    return "The symmetric key size {0} is invalid for {1}.";
                case SamlExceptionStatus.KeyTypeDoesNotMatchTheSignatureAlgorithm:
                    return "The key type doesn't match the signature algorithm.";
                // Takes one argument. Passing only an exception, as in (KeyTypeIsNotSupported,
                // ex), fills {0} with ex.ToString() and also makes ex the inner exception.
                case SamlExceptionStatus.KeyTypeIsNotSupported:
                    return "The key type {0} is not supported.";
                case SamlExceptionStatus.MissingSignatureAlgorithm:
                    return "The signature algorithm is missing.";
                case SamlExceptionStatus.NoDataEncryptionMethodHasBeenSpecified:
                    return "No data encryption method has been specified.";
                case SamlExceptionStatus.SignatureAlgorithmIsNotSupported:
                    return "The signature algorithm {0} is not supported.";
                case SamlExceptionStatus.UnsupportedEncryptedKeyInfoEncryptionMethod:
                    return "The encrypted key info encryption method {0} is not supported.";
                case SamlExceptionStatus.UnsupportedKeyAlgorithm:
                    return "The key algorithm {0} is not supported.";
                case SamlExceptionStatus.FailedToConvertFromBase64String:
                    return "Failed to convert from a base 64 string.";
                case SamlExceptionStatus.FailedToConvertHttpRedirectEncodedMessage:
                    return "Failed to convert the HTTP redirect encoded message.";
                case SamlExceptionStatus.FailedToConvertHttpRedirectSignature:
                    return "Failed to convert the HTTP redirect signature.";
                case SamlExceptionStatus.FailedToConvertIndexToInteger:
                    return "Failed to convert the index to an integer.";
                case SamlExceptionStatus.FailedToConvertSamlMessage:
                    return "Failed to convert the SAML message.";
                // Takes one argument, placed before "to a Boolean value".
                case SamlExceptionStatus.FailedToConvertToBooleanValue:
                    return "Failed to convert {0} to a Boolean value.";
                case SamlExceptionStatus.FailedToConvertToDateTime:
                    return "Failed to convert to a date and time.";
                case SamlExceptionStatus.FailedToReceiveRequest:
                    return "Failed to receive the request.";
                case SamlExceptionStatus.FailedToSendReceiveRequestResponseOverSoap:
                    return "Failed to send the request or receive the response over SOAP.";
                case SamlExceptionStatus.FailedToSendResponse:
                    return "Failed to send the response.";
                // This and the next two templates each take one argument in {0}.
                case SamlExceptionStatus.InvalidBindingUri:
                    return "The binding {0} is invalid.";
                case SamlExceptionStatus.MissingRequiredFormVariableInHttpPost:
                    return "The HTTP POST is missing the required form variable {0}.";
                case SamlExceptionStatus.QueryStringIsMissingMessageParameter:
                    return "The query string is missing the {0} parameter.";
                case SamlExceptionStatus.XmlIsNotABaseId:
                    return "The XML is not a BaseID.";
                case SamlExceptionStatus.XmlIsNotAManageNameIdService:
                    return "The XML is not a ManageNameIDService.";
                case SamlExceptionStatus.XmlIsNotANameIdFormat:
                    return "The XML is not a NameIDFormat.";
                case SamlExceptionStatus.XmlIsNotASaml20Assertion:
                    return "The XML is not a SAML 2.0 assertion.";
                case SamlExceptionStatus.XmlIsNotAServiceDescription:
                    return "The XML is not a ServiceDescription.";
                case SamlExceptionStatus.XmlIsNotAServiceName:
                    return "The XML is not a ServiceName.";
                case SamlExceptionStatus.XmlIsNotASingleLogoutService:
                    return "The XML is not a SingleLogoutService.";
                case SamlExceptionStatus.XmlIsNotAnArtifactResolutionService:
                    return "The XML is not an ArtifactResolutionService.";
                case SamlExceptionStatus.XmlIsNotAnArtifactResolve:
                    return "The XML is not an ArtifactResolve.";
                case SamlExceptionStatus.XmlIsNotAnArtifactResponse:
                    return "The XML is not an ArtifactResponse.";
                case SamlExceptionStatus.XmlIsNotAnAssertionConsumerService:
                    return "The XML is not an AssertionConsumerService.";
                case SamlExceptionStatus.XmlIsNotAnAssertionIdRef:
                    return "The XML is not an AssertionIDRef.";
                case SamlExceptionStatus.XmlIsNotAnAssertionIdRequestService:
                    return "The XML is not an AssertionIDRequestService.";
                case SamlExceptionStatus.XmlIsNotAnAttributeProfile:
                    return "The XML is not an AttributeProfile.";
                case SamlExceptionStatus.XmlIsNotAnAttributeService:
                    return "The XML is not an AttributeService.";
                // The message names the element AuthzDecisionQuery, and the next one names
                // AuthnQuery. Callers see that text, not the status name.
                case SamlExceptionStatus.XmlIsNotAnAuthenticationDecisionQuery:
                    return "The XML is not an AuthzDecisionQuery.";
                case SamlExceptionStatus.XmlIsNotAnAuthenticationQuery:
                    return "The XML is not an AuthnQuery.";
                case SamlExceptionStatus.XmlIsNotAnAuthenticationRequest:
                    return "The XML is not an AuthnRequest.";
                case SamlExceptionStatus.XmlIsNotAnAuthnContextDeclRef:
                    return "The XML is not an AuthnContextDeclRef.";
                case SamlExceptionStatus.XmlIsNotAnAuthnQueryService:
                    return "The XML is not an AuthnQueryService.";
                case SamlExceptionStatus.XmlIsNotAnAuthnStatement:
                    return "The XML is not an AuthnStatement.";
                case SamlExceptionStatus.XmlIsNotAnAuthzDecisionStatement:
                    return "The XML is not an AuthzDecisionStatement.";
                case SamlExceptionStatus.XmlIsNotAnAuthzService:
                    return "The XML is not an AuthzService.";
                case SamlExceptionStatus.XmlIsNotAnNameIdMappingService:
                    return "The XML is not a NameIDMappingService.";
                case SamlExceptionStatus.XmlIsNotAnSingleSignOnService:
                    return "The XML is not a SingleSignOnService.";
                case SamlExceptionStatus.XmlIsNotConditions:
                    return "The XML is not Conditions.";
            }
            // A status with no case above yields its member name, or its number when the value is
            // not a defined member. Such a message has no placeholders, so the arguments only
            // matter for the inner-exception search.
            return status.ToString();
        }
    }
}

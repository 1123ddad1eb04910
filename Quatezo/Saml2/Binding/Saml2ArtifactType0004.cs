/*
 * Represents a SAML 2.0 type 0x0004 artifact of 44 bytes: a two-byte type code, a two-byte
 * endpoint index, a 20-byte source id and a 20-byte message handle. An artifact can be built from
 * its parts, parsed from base64 text or raw bytes, or read from an HTTP query string or POST form
 * together with its relay state. It is sent as a SAMLart parameter by redirect or by a posted HTML
 * form. The type code and endpoint index live in the Saml2Artifact base, and the source id and
 * message handle are held here.
 */
using System;
using Quatezo.Saml;
using Quatezo.Saml.Binding;
using System.Web;
using System.Collections.Specialized;
using System.IO;
using Quatezo.Diagnostics;
using System.Security.Cryptography;
using Quatezo.Saml2;

namespace Quatezo.Saml2.Binding
{
    public class Saml2ArtifactType0004 : Saml2Artifact
    {
        /// <summary>
        /// The constructors pass this code to the base, and the parsers reject data that starts
        /// with any other pair of bytes.
        /// </summary>
        private static readonly byte[] artifactTypeCode = new byte[] { 0x00, 0x04 };

        private byte[] sourceId;
        private byte[] messageHandle;

        /// <summary>
        /// Leaves SourceId and MessageHandle null with a zeroed endpoint index, so both must be set
        /// before RemainingArtifact is read.
        /// </summary>
        public Saml2ArtifactType0004()
            : base(artifactTypeCode, new byte[2])
        {
        }


        public Saml2ArtifactType0004(byte[] sourceId, byte[] messageHandle)
            : base(artifactTypeCode, new byte[2])
        {
            this.sourceId = sourceId;
            this.messageHandle = messageHandle;
        }


        public Saml2ArtifactType0004(byte[] endpointIndex, byte[] sourceId, byte[] messageHandle)
            : base(artifactTypeCode, endpointIndex)
        {
            this.sourceId = sourceId;
            this.messageHandle = messageHandle;
        }


        /// <summary>
        /// Decodes a base64 artifact. Data shorter than 44 bytes or with a type code other than
        /// 0x00 0x04 is rejected, while longer data is accepted and bytes past index 43 are
        /// ignored. Every failure, including bad base64, is wrapped as Type4ArtifactIsInvalid.
        /// </summary>
        public Saml2ArtifactType0004(string artifact)
            : base(artifactTypeCode, new byte[2])
        {
            // The length of SourceID is 20 bytes

            try
            {
                byte[] artifactData = Convert.FromBase64String(artifact);

                if (artifactData.Length < 44)
                {
                    throw new Quatezo.Saml.SamlException(Quatezo.Saml.SamlExceptionStatus.Type4ArtifactIsTooShort);
                }

                // [0,1] is the type, must be 0x0004
                for (int i = 0; i < artifactTypeCode.Length; i++)
                {
                    if (artifactData[i] != artifactTypeCode[i])
                    {
                        throw new Quatezo.Saml.SamlException(Quatezo.Saml.SamlExceptionStatus.ArtifactTypeCodeIsInvalid);
                    }
                }

                // [2, 3] are the assertion consumer endpoints index
                this.TypeCode = new byte[2];
                // Fresh arrays copied from bytes 0-1 and 2-3 replace the placeholder endpoint
                // index given to the base.
                this.EndpointIndex = new byte[2];
                Array.Copy(artifactData, 0, this.TypeCode, 0, 2);
                Array.Copy(artifactData, 2, this.EndpointIndex, 0, 2);

                // [4-23] is the source id
                this.sourceId = new byte[20];
                Array.Copy(artifactData, 4, this.sourceId, 0, 20);

                // [24-43] is the message handle
                this.messageHandle = new byte[20];
                Array.Copy(artifactData, 24, this.messageHandle, 0, 20);
            }
            catch (Exception e)
            {
                throw new Quatezo.Saml.SamlException(e, Quatezo.Saml.SamlExceptionStatus.Type4ArtifactIsInvalid);
            }
        }


        /// <summary>
        /// Unlike the string constructor, this demands exactly 44 raw bytes and reports problems as
        /// ArgumentException. For example, bytes starting 00 04 00 01 give endpoint index 00 01,
        /// with the source id from bytes 4-23 and the message handle from bytes 24-43.
        /// </summary>
        public static Saml2ArtifactType0004 Parse(byte[] artifact)
        {            
            if (artifact.Length != 44)
            {
                throw new ArgumentException("Artifact length must be 44 bytes it was " + artifact.Length + "bytes");
            }

            // Always 0x0004 for this binding
            var typecode = new byte[] { artifact[0], artifact[1] };
            if (!BitComparer.Compare(typecode, artifactTypeCode))
            {
                throw new ArgumentException("Illegal artifact type code");
            }

            //2 bytes long assertion consumer endpoint index
            var endpointIndex = new byte[] { artifact[2], artifact[3] };

            //20 bytes source id
            var sourceId = new byte[20];
            Array.Copy(artifact, 4, sourceId, 0, 20);
            
            //20 bytes long message handle
            var messageHandle = new byte[20];
            Array.Copy(artifact, 24, messageHandle, 0, 20);

            return new Saml2ArtifactType0004(endpointIndex, sourceId, messageHandle);
        }

        /// <summary>
        /// Two bytes of EndPointIndex, next 20 bytes sourceId and the rest is the MessageHandle.
        /// </summary>
        public override byte[] RemainingArtifact
        {
            get
            {
                // Holds 42 bytes, the artifact without its type code: endpoint index at 0-1,
                // source id at 2-21 and message handle at 22-41. Array.Copy throws if either array
                // is null or shorter than 20 bytes.
                byte[] remainingArtifact = new byte[42];
                Array.Copy(EndpointIndex, 0, remainingArtifact, 0, 2);
                Array.Copy(SourceId, 0, remainingArtifact, 2, 20);
                Array.Copy(MessageHandle, 0, remainingArtifact, 22, 20);
                return remainingArtifact;
            }
        }


        public byte[] SourceId
        {
            get { return sourceId; }
            set { sourceId = value; }
        }


        public byte[] MessageHandle
        {
            get { return messageHandle; }
            set { messageHandle = value; }
        }

        public void SendPostForm(HttpResponse httpResponse, string assertionConsumerServiceUrl, string relayState)
        {
            SendPostForm(httpResponse.OutputStream, assertionConsumerServiceUrl, relayState);
        }

        public void SendPostForm(Stream outputStream, string assertionConsumerServiceUrl, string relayState)
        {
            // The artifact's string form is posted as SAMLart. RelayState is added whenever it is
            // non-null, so an empty string is still sent.
            HtmlPost post = new HtmlPost();
            post.ReceiverUrl = assertionConsumerServiceUrl;
            post.AddParameter("SAMLart", this.ToString());
            if (relayState != null)
            {
                post.AddParameter("RelayState", relayState);
            }
            post.Send(outputStream);
        }

        public void Redirect(HttpResponse httpResponse, string assertionConsumerServiceUrl, string relayState)
        {
            if (XTrace.HasListeners())
            {
                Support.TraceMessage("Saml Artifact Type0004 Redirect");
                Support.TraceMessage("RedirectUrl: {0}, artifact: {1}, relayState: {2}", assertionConsumerServiceUrl, this.ToString(), relayState);
            }

            // Uses the same parameters as the POST form, delivered as a redirect to the consumer
            // URL.
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("SAMLart", this.ToString());
            if (relayState != null)
            {
                parameters.Add("RelayState", relayState);
            }

            Support.Redirect(httpResponse, assertionConsumerServiceUrl, parameters);
        }


        /// <summary>
        /// Only the two Create methods fill this in, so it is null for artifacts built any other
        /// way.
        /// </summary>
        private string relayState;
        public string RelayState
        {
            get { return relayState; }
        }



        /// <summary>
        /// Reads SAMLart from the query string, parses it with the string constructor and records
        /// RelayState. Any failure, a missing parameter included, is wrapped as
        /// FailedToReceiveArtifact.
        /// </summary>
        public static Saml2ArtifactType0004 CreateFromHttpArtifactQueryString(HttpRequest httpRequest)
        {
            try
            {
                string artifact = Support.GetQueryParameter(httpRequest, "SAMLart");
                if (string.IsNullOrEmpty(artifact))
                {
                    throw new Quatezo.Saml.SamlException(Quatezo.Saml.SamlExceptionStatus.QueryStringIsMissingSamlArt);
                }
                Saml2ArtifactType0004 samlArtifact = new Saml2ArtifactType0004(artifact);

                samlArtifact.relayState = Support.GetQueryParameter(httpRequest, "RelayState");
                if (XTrace.HasListeners()) { Support.TraceMessage("Create from Http Artifact Query String. Artifact: {0}, relayState: {1}", samlArtifact.ToString(), samlArtifact.relayState); }

                return samlArtifact;
            }
            catch (Exception e)
            {
                throw new Quatezo.Saml.SamlException(e, Quatezo.Saml.SamlExceptionStatus.FailedToReceiveArtifact);
            }
        }


        /// <summary>
        /// This form version does not wrap its exceptions. A missing field surfaces as
        /// SamlArtHiddenFieldIsMissing and a bad value as Type4ArtifactIsInvalid.
        /// </summary>
        public static Saml2ArtifactType0004 CreateFromHttpArtifactHttpForm(HttpRequest httpRequest)
        {
            Support.TraceMessage("Creating from http artifact POST form");

            string artifact = Support.GetFormParameter(httpRequest, "SAMLart");
            if (string.IsNullOrEmpty(artifact))
            {
                throw new Quatezo.Saml.SamlException(Quatezo.Saml.SamlExceptionStatus.SamlArtHiddenFieldIsMissing);
            }

            Saml2ArtifactType0004 saml2Artifact = new Saml2ArtifactType0004(artifact);

            saml2Artifact.relayState = Support.GetFormParameter(httpRequest, "RelayState");
            if (XTrace.HasListeners()) { Support.TraceMessage("HTTP Artifact type 0004, received artifact in HTTP form. Artifact:{0}, relayState:{1}", saml2Artifact.ToString(), saml2Artifact.relayState); }

            return saml2Artifact;
        }


        /// <summary>
        /// Applies only the string constructor's length and type checks, without building an
        /// object. Invalid base64 is not caught here and throws FormatException.
        /// </summary>
        public static bool IsValid(string artifact)
        {
            byte[] artifactData = Convert.FromBase64String(artifact);


            if (artifactData.Length < 44)
            {
                return false;
            }

            // [0,1] is the type, must be 0x0004
            for (int i = 0; i < artifactTypeCode.Length; i++)
            {
                if (artifactData[i] != artifactTypeCode[i])
                {
                    return false;
                }
            }

            return true;
        }
    }

}

/*
 * Holds the three object identifiers of GOST public key parameters (public key set, digest set and
 * encryption set) and reads and writes them as an ASN.1 SEQUENCE through the IAsnSerializable
 * callbacks. Parsing first checks the outer tag, then hands out a fresh identifier for each of the
 * first three elements by position, and afterwards checks that the first two are present. Encoding
 * leaves out the encryption set when it equals the value the default constructor assigns, so
 * round-tripping a default object yields a two-element sequence.
 */
namespace Quatezo.Security.Cryptography.Pkcs
{
                        internal class GostPublicKeyParameters : IAsnSerializable
    {
        AsnObjectIdentifier publicKeyParamSet;
        AsnObjectIdentifier digestParamSet;
        AsnObjectIdentifier encryptionParamSet;

                                        public PkcsObjectIdentifier PublicKeyParameterSet
        {
            get
            {
                return publicKeyParamSet.Oid;
            }
        }

        public PkcsObjectIdentifier DigestParameterSet
        {
            get
            {
                return digestParamSet.Oid;
            }
        }

        public PkcsObjectIdentifier EncryptionParameterSet
        {
            get
            {
                return encryptionParamSet.Oid;
            }
        }

                        /// <summary>
                        /// Fills all three sets with fixed identifiers, so an object built here
                        /// encodes only the public key and digest sets.
                        /// </summary>
                        public GostPublicKeyParameters ()
        {
            publicKeyParamSet = new AsnObjectIdentifier("1.2.643.2.2.36.0");
            digestParamSet = new AsnObjectIdentifier("1.2.643.2.2.30.1");
            encryptionParamSet = new AsnObjectIdentifier("1.2.643.2.2.31.1");
        }

                        void IAsnSerializable.Parse (AsnTag tag, bool constructed, int index)
        {
            AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
        }

                        IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
        {
            // Each call replaces the field with an empty identifier for the parser to fill, so
            // parsed values overwrite the defaults; positions past the third get null.
            switch (index)
            {
                case 0:
                    publicKeyParamSet = new AsnObjectIdentifier();
                    return publicKeyParamSet;
                case 1:
                    digestParamSet = new AsnObjectIdentifier();
                    return digestParamSet;
                case 2:
                    encryptionParamSet = new AsnObjectIdentifier();
                    return encryptionParamSet;
                default:
                    return null;
            }
        }

                        void IAsnSerializable.Decode (byte[] data, int offset, int count)
        {
            // nothing to do
        }

                        /// <summary>
                        /// Only the public key and digest sets are checked here; the encryption set
                        /// is not required.
                        /// </summary>
                        void IAsnSerializable.ProcessElements ()
        {
            if (publicKeyParamSet == null)
            {
                throw new System.Security.Cryptography.CryptographicException("Public key parameter set not found in DSS signature.");
            }
            else if (digestParamSet == null)
            {
                throw new System.Security.Cryptography.CryptographicException("Digest parameter set not found in DSS signature.");
            }
        }

                        void IAsnSerializable.Encode (AsnEncodingContext writer)
        {
            // Write out elements in correct order.
            if (encryptionParamSet.Oid.Value == "1.2.643.2.2.31.1")
            {
                // Two-element form, chosen when the encryption set matches the identifier the
                // default constructor assigns.
                writer.EncodeValues
                (
                    publicKeyParamSet, 
                    digestParamSet
                );
            }
            else
            {
                // Any other encryption set is written as a third element after the digest set.
                writer.EncodeValues
                (
                    publicKeyParamSet, 
                    digestParamSet, 
                    encryptionParamSet
                );
            }
        }
    }
}

/*
 * Reads and writes an originator public key as an ASN.1 SEQUENCE of an algorithm identifier
 * followed by a raw public-key element. GetElementToParse creates each field fresh at positions 0
 * and 1. ProcessElements then rejects a sequence that lacks either one, and Encode writes both
 * back in the same order.
 */
using Quatezo.Security.Cryptography.Pkcs;
                        internal class OriginatorPublicKey : IAsnSerializable
    {
        PkcsAlgorithmIdentifier algorithm;
        AsnRawElement publicKey;

                        public PkcsAlgorithmIdentifier Algorithm
        {
            get { return algorithm; }
        }

                        public byte[] PublicKey
        {
            // publicKey is only assigned in GetElementToParse, so reading this before parsing
            // dereferences null.
            get { return publicKey.Value; }
        }

                        void IAsnSerializable.Parse (AsnTag tag, bool constructed, int index)
        {
            AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
        }

                        IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
        {
            switch (index)
            {
                // Each call makes a new instance, so a repeated position replaces the earlier
                // value.
                case 0: algorithm = new PkcsAlgorithmIdentifier(); return algorithm;
                case 1: publicKey = new AsnRawElement(); return publicKey;
            }

            return null;
        }

                        void IAsnSerializable.Decode (byte[] data, int offset, int count)
        {
            // nothing to do
        }

                        void IAsnSerializable.ProcessElements ()
        {
            // check that the mandatory fields are present.
            if (algorithm == null)
            {
                throw new System.Security.Cryptography.CryptographicException("Originator identifier does not contain an algorithm.");
            }
            else if (publicKey == null)
            {
                throw new System.Security.Cryptography.CryptographicException("Originator identifier does not contain a public key.");
            }
        }

                        void IAsnSerializable.Encode (AsnEncodingContext writer)
        {
            // write out the elements in the correct order.
            writer.EncodeValues(AsnTag.Sequence, algorithm, publicKey);
        }
    }

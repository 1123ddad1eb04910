                        /// <summary>
                        /// Holds an issuer name and a serial number as an ASN.1 SEQUENCE of two
                        /// children, set either by the two-argument constructor or by the decoder.
                        /// While decoding, Parse checks the outer tag, GetElementToParse creates a
                        /// fresh child for position 0 (issuer) or 1 (serial), and ProcessElements,
                        /// called after all children, rejects a sequence missing either. Encode
                        /// writes the same two children in that order.
                        /// </summary>
                        internal class IssuerAndSerialNumber : IAsnSerializable
    {
        private AlgorithmIdentifier issuer;
        private AsnInteger serialNumber;

                        /// <summary>
                        /// Leaves both fields null until decoding fills them through
                        /// GetElementToParse.
                        /// </summary>
                        public IssuerAndSerialNumber() {}

                        /// <summary>
                        /// The serial bytes go to AsnInteger as given.
                        /// </summary>
                        public IssuerAndSerialNumber(DistinguishedName issuerName, byte[] serial)
        {
            issuer = new AlgorithmIdentifier(issuerName);
            serialNumber = new AsnInteger(serial);
        }

                        public DistinguishedName Issuer
        {
            get { return issuer.Algorithm; }
        }

                        public byte[] SerialNumber
        {
            get { return serialNumber.Value; }
        }

                        void IAsnSerializable.Parse (AsnTag tag, bool constructed, int index)
        {
            AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
        }

                        IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
        {
            // Only plain positions 0 and 1 are taken; a third child, or one under a context tag
            // whose index is 0x10000 + n, reaches default and is skipped.
            switch (index)
            {
                case 0:
                {
                    issuer = new AlgorithmIdentifier();
                    return issuer;
                }
                case 1:
                {
                    serialNumber = new AsnInteger();
                    return serialNumber;
                }
                default:
                {
                    return null;
                }
            }
        }

                        void IAsnSerializable.Decode (byte[] data, int offset, int count)
        {
            // nothing to do
        }

                        void IAsnSerializable.ProcessElements ()
        {
            // check that the mandatory fields are present.
            if (issuer == null)
            {
                // With both children missing, this issuer error is the one reported, since it is
                // checked first.
                throw new System.Security.Cryptography.CryptographicException("Subject identifier does not contain an issuer.");
            }
            else if (serialNumber == null)
            {
                throw new System.Security.Cryptography.CryptographicException("Subject identifier does not contain a serial number.");
            }
        }

                        void IAsnSerializable.Encode (AsnEncodingContext writer)
        {
            // write out the elements in the correct order.
            writer.EncodeValues(AsnTag.Sequence, issuer, serialNumber);
        }
    }

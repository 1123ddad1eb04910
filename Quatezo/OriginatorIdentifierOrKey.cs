                        /// <summary>
                        /// Decodes and encodes an ASN.1 choice between an issuer and serial number,
                        /// a subject key identifier under implicit tag 0, and an originator public
                        /// key under implicit tag 1. Parse picks the alternative from the index and
                        /// stores it in both choice and its typed field. Every later decoding and
                        /// encoding step is then forwarded to choice. ToSubjectIdentifier wraps
                        /// whichever typed field Parse filled.
                        /// </summary>
                        internal class OriginatorIdentifierOrKey : IAsnSerializable
                        {
        private IssuerAndSerialNumber issuerAndSerialNumber;
        private AsnOctetString subjectKeyIdentifier;
        private OriginatorPublicKey originatorKey;
        private IAsnSerializable choice;

                        /// <summary>
                        /// Returns null before any Parse, or when Parse took the ignored element
                        /// for an unlisted index.
                        /// </summary>
                        public SubjectIdentifier ToSubjectIdentifier() {
            if (issuerAndSerialNumber != null)
                return new SubjectIdentifier(issuerAndSerialNumber);
            if (subjectKeyIdentifier != null)
                return new SubjectIdentifier(subjectKeyIdentifier);
            if (originatorKey != null)
                return new SubjectIdentifier(originatorKey);
            return null;
        }

                        public OriginatorIdentifierOrKey() {}

                        void IAsnSerializable.Parse (AsnTag tag, bool constructed, int index)
        {
            AsnSerializer.CheckTag(AsnTag.Any, tag, constructed);
            // Only these three index values are known alternatives. The tagged ones are wrapped
            // with tag number 0 or 1 and their underlying tag, while the typed field keeps the
            // inner object for ToSubjectIdentifier.
            switch (index) {
                case 0x00000000:
                    choice = issuerAndSerialNumber = new IssuerAndSerialNumber();
                    break;
                case 0x00010000:
                    subjectKeyIdentifier = new AsnOctetString();
                    choice = new AsnImplicitTaggedValue(subjectKeyIdentifier, 0, AsnTag.OctetString);
                    break;
                case 0x00010001:
                    originatorKey = new OriginatorPublicKey();
                    choice = new AsnImplicitTaggedValue(originatorKey, 1, AsnTag.Sequence);
                    break;
                default:
                    choice = AsnIgnoredElement.Value;
                    break;
            }
                                    // The check above uses AsnTag.Any, so the tag is really
                                    // checked by the chosen element here.
                                    choice.Parse (tag, constructed, index);
        }

                        IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
        {
            if (choice != null)
                return choice.GetElementToParse(tag, constructed, index);
            else
                return null;
        }

                        void IAsnSerializable.Decode (byte[] data, int offset, int count)
        {
            if (choice != null)
                choice.Decode(data, offset, count);
        }

                        void IAsnSerializable.ProcessElements ()
        {
            if (choice != null)
                choice.ProcessElements();
        }

                        /// <summary>
                        /// Unlike the forwarders above, this has no null guard, so Encode needs
                        /// choice to be set by Parse first.
                        /// </summary>
                        void IAsnSerializable.Encode (AsnEncodingContext writer)
        {
            choice.Encode(writer);
        }
    }

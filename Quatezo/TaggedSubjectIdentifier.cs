                        /// <summary>
                        /// Wraps a subject identifier as an implicitly tagged choice: issuer and
                        /// serial number under [0], or a subject key identifier under [2]. The
                        /// constructors that take a value serve encoding. The int constructor
                        /// builds an empty element for the decoder to fill. ToSubjectIdentifier
                        /// then turns whichever part was set into a SubjectIdentifier.
                        /// </summary>
                        internal class TaggedSubjectIdentifier
                        {
        private IssuerAndSerialNumber issuerAndSerialNumber;
        private AsnOctetString subjectKeyIdentifier;
        private IAsnSerializable choice;

                        public TaggedSubjectIdentifier(IssuerAndSerialNumber issuerAndSerial) {
            issuerAndSerialNumber = issuerAndSerial;
            choice = new AsnImplicitTaggedValue(issuerAndSerialNumber, 0, AsnTag.Sequence);
        }

                        public TaggedSubjectIdentifier(AsnOctetString keyIdentifier) {
            subjectKeyIdentifier = keyIdentifier;
            choice = new AsnImplicitTaggedValue(subjectKeyIdentifier, 2, AsnTag.OctetString);
        }

                        public SubjectIdentifier ToSubjectIdentifier() {
            if (issuerAndSerialNumber != null)
                return new SubjectIdentifier(issuerAndSerialNumber);
            if (subjectKeyIdentifier != null)
                return new SubjectIdentifier(subjectKeyIdentifier);
            return null;
        }

                        /// <summary>
                        /// 0x00010000 selects the [0] issuer-and-serial form and 0x00010002 the [2]
                        /// key identifier. Any other value gets AsnIgnoredElement.Value, which
                        /// leaves both parts null, so ToSubjectIdentifier returns null.
                        /// </summary>
                        public TaggedSubjectIdentifier(int tag) {
            switch (tag) {
                case 0x00010000:
                    issuerAndSerialNumber = new IssuerAndSerialNumber();
                    choice = new AsnImplicitTaggedValue(issuerAndSerialNumber, 0, AsnTag.Sequence);
                    break;
                case 0x00010002:
                    subjectKeyIdentifier = new AsnOctetString();
                    choice = new AsnImplicitTaggedValue(subjectKeyIdentifier, 2, AsnTag.OctetString);
                    break;
                default:
                    choice = AsnIgnoredElement.Value;
                    break;
            }
        }

                        public IAsnSerializable GetElement() {
            return choice;
        }
    }

                        /// <summary>
                        /// Holds one of two identifier forms. Choice carries the tag used for
                        /// encoding: 0 for issuer and serial, 2 for a key identifier.
                        /// </summary>
                        internal class Quatezo_OH
                        {
        private Quatezo_LH issuerAndSerialNumber;
        private Quatezo_RB subjectKeyIdentifier;
        private Quatezo_GB choice;

                        public Quatezo_OH(Quatezo_LH issuerAndSerial) {
            issuerAndSerialNumber = issuerAndSerial;
            choice = new Quatezo_BB(issuerAndSerialNumber, 0, Quatezo_FB.M);
        }

                        public Quatezo_OH(Quatezo_RB keyIdentifier) {
            subjectKeyIdentifier = keyIdentifier;
            choice = new Quatezo_BB(subjectKeyIdentifier, 2, Quatezo_FB.H);
        }

                        /// <summary>
                        /// The issuer and serial form wins when both are set. Null is returned when
                        /// neither is set.
                        /// </summary>
                        public Quatezo_MH Quatezo_MEE() {
            if (issuerAndSerialNumber != null)
                return new Quatezo_MH(issuerAndSerialNumber);
            if (subjectKeyIdentifier != null)
                return new Quatezo_MH(subjectKeyIdentifier);
            return null;
        }

                        /// <summary>
                        /// Only 0x00010000 and 0x00010002 create a field; the value minus
                        /// 0x00010000 gives the tag, so 0x00010002 becomes 2. Other values leave
                        /// both fields null.
                        /// </summary>
                        public Quatezo_OH(int tag) {
            switch (tag) {
                case 0x00010000:
                    issuerAndSerialNumber = new Quatezo_LH();
                    choice = new Quatezo_BB(issuerAndSerialNumber, 0, Quatezo_FB.M);
                    break;
                case 0x00010002:
                    subjectKeyIdentifier = new Quatezo_RB();
                    choice = new Quatezo_BB(subjectKeyIdentifier, 2, Quatezo_FB.H);
                    break;
                default:
                    choice = Quatezo_IB.Quatezo_J1C;
                    break;
            }
        }

                        public Quatezo_GB Quatezo_EEE() {
            return choice;
        }
    }

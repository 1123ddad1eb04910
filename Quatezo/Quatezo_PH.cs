                        /// <summary>
                        /// Picks one of three identifier forms when its element starts. All later
                        /// calls go to that form.
                        /// </summary>
                        internal class Quatezo_PH : Quatezo_GB
                        {
        private Quatezo_LH issuerAndSerialNumber;
        private Quatezo_RB subjectKeyIdentifier;
        private Quatezo_NH originatorKey;
        private Quatezo_GB choice;

                        /// <summary>
                        /// Precedence is issuer and serial, then key identifier, then originator
                        /// key. Null is returned when none is set.
                        /// </summary>
                        public Quatezo_MH Quatezo_MEE() {
            if (issuerAndSerialNumber != null)
                return new Quatezo_MH(issuerAndSerialNumber);
            if (subjectKeyIdentifier != null)
                return new Quatezo_MH(subjectKeyIdentifier);
            if (originatorKey != null)
                return new Quatezo_MH(originatorKey);
            return null;
        }

                        public Quatezo_PH() {}

                        /// <summary>
                        /// The form is chosen by index: 0 is the untagged issuer and serial,
                        /// 0x00010000 the key identifier with tag 0, and 0x00010001 the originator
                        /// key with tag 1.
                        /// </summary>
                        void Quatezo_GB.Quatezo_CTC (Quatezo_FB tag, bool constructed, int index)
        {
            Quatezo_JB.Quatezo_B1C(Quatezo_FB.D, tag, constructed);
            switch (index) {
                case 0x00000000:
                    choice = issuerAndSerialNumber = new Quatezo_LH();
                    break;
                case 0x00010000:
                    subjectKeyIdentifier = new Quatezo_RB();
                    choice = new Quatezo_BB(subjectKeyIdentifier, 0, Quatezo_FB.H);
                    break;
                case 0x00010001:
                    originatorKey = new Quatezo_NH();
                    choice = new Quatezo_BB(originatorKey, 1, Quatezo_FB.M);
                    break;
                default:
                    choice = Quatezo_IB.Quatezo_J1C;
                    break;
            }
                                    // The start of the element is forwarded so the chosen form
                                    // runs its own tag handling.
                                    choice.Quatezo_CTC (tag, constructed, index);
        }

                        Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
        {
            // Choice stays null until an element has started. These calls then do nothing or
            // return null.
            if (choice != null)
                return choice.Quatezo_C1C(tag, constructed, index);
            else
                return null;
        }

                        void Quatezo_GB.Quatezo_D1C (byte[] data, int offset, int count)
        {
            if (choice != null)
                choice.Quatezo_D1C(data, offset, count);
        }

                        void Quatezo_GB.Quatezo_I2B ()
        {
            if (choice != null)
                choice.Quatezo_I2B();
        }

                        void Quatezo_GB.Quatezo_E1C (Quatezo_LB writer)
        {
            choice.Quatezo_E1C(writer);
        }
    }

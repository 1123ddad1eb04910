                        /// <summary>
                        /// Issuer name paired with a serial number. Both fields are required.
                        /// </summary>
                        internal class Quatezo_LH : Quatezo_GB
    {
        private AlgorithmIdentifier issuer;
        private Quatezo_NB serialNumber;

                        public Quatezo_LH() {}

                        /// <summary>
                        /// The serial bytes go to Quatezo_NB as given.
                        /// </summary>
                        public Quatezo_LH(Quatezo_OE issuerName, byte[] serial)
        {
            issuer = new AlgorithmIdentifier(issuerName);
            serialNumber = new Quatezo_NB(serial);
        }

                        public Quatezo_OE Quatezo_VBD
        {
            get { return issuer.Quatezo_J1C; }
        }

                        public byte[] Quatezo_Z3D
        {
            get { return serialNumber.Quatezo_J1C; }
        }

                        void Quatezo_GB.Quatezo_CTC (Quatezo_FB tag, bool constructed, int index)
        {
            Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, constructed);
        }

                        /// <summary>
                        /// Position decides the field: 0 is the issuer and 1 the serial number.
                        /// Extra children return null.
                        /// </summary>
                        Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
        {
            switch (index)
            {
                case 0:
                {
                    issuer = new AlgorithmIdentifier();
                    return issuer;
                }
                case 1:
                {
                    serialNumber = new Quatezo_NB();
                    return serialNumber;
                }
                default:
                {
                    return null;
                }
            }
        }

                        void Quatezo_GB.Quatezo_D1C (byte[] data, int offset, int count)
        {
            // nothing to do
        }

                        /// <summary>
                        /// A decoded value must contain both fields. Otherwise the getters above
                        /// would dereference null.
                        /// </summary>
                        void Quatezo_GB.Quatezo_I2B ()
        {
            // check that the mandatory fields are present.
            if (issuer == null)
            {
                throw new System.Security.Cryptography.CryptographicException("Subject identifier does not contain an issuer.");
            }
            else if (serialNumber == null)
            {
                throw new System.Security.Cryptography.CryptographicException("Subject identifier does not contain a serial number.");
            }
        }

                        void Quatezo_GB.Quatezo_E1C (Quatezo_LB writer)
        {
            // write out the elements in the correct order.
            writer.Quatezo_R2C(Quatezo_FB.M, issuer, serialNumber);
        }
    }

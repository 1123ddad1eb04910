using Quatezo.Security.Cryptography.Pkcs;
                        /// <summary>
                        /// Algorithm and public key of an originator. Both are required.
                        /// </summary>
                        internal class Quatezo_NH : Quatezo_GB
    {
        Quatezo_SE algorithm;
        Quatezo_DB publicKey;

                        public Quatezo_SE Quatezo_GIE
        {
            get { return algorithm; }
        }

                        public byte[] Quatezo_HIE
        {
            get { return publicKey.Quatezo_J1C; }
        }

                        void Quatezo_GB.Quatezo_CTC (Quatezo_FB tag, bool constructed, int index)
        {
            Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, constructed);
        }

                        /// <summary>
                        /// Position 0 is the algorithm and 1 the public key. Any other child
                        /// returns null.
                        /// </summary>
                        Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
        {
            switch (index)
            {
                case 0: algorithm = new Quatezo_SE(); return algorithm;
                case 1: publicKey = new Quatezo_DB(); return publicKey;
            }

            return null;
        }

                        void Quatezo_GB.Quatezo_D1C (byte[] data, int offset, int count)
        {
            // nothing to do
        }

                        /// <summary>
                        /// Both fields must be present after decoding. Otherwise the getters would
                        /// dereference null.
                        /// </summary>
                        void Quatezo_GB.Quatezo_I2B ()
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

                        void Quatezo_GB.Quatezo_E1C (Quatezo_LB writer)
        {
            // write out the elements in the correct order.
            writer.Quatezo_R2C(Quatezo_FB.M, algorithm, publicKey);
        }
    }

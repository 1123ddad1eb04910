namespace Quatezo.Security.Cryptography.Pkcs
{
                        /// <summary>
                        /// Parameter sets for a signature. The constructor fills in all three, so
                        /// an element that is absent during decoding keeps its default.
                        /// </summary>
                        internal class Quatezo_FH : Quatezo_GB
    {
        Quatezo_RG publicKeyParamSet;
        Quatezo_RG digestParamSet;
        Quatezo_RG encryptionParamSet;

                                        public Quatezo_GE Quatezo_MGE
        {
            get
            {
                return publicKeyParamSet.Quatezo_U4C;
            }
        }

        public Quatezo_GE Quatezo_NGE
        {
            get
            {
                return digestParamSet.Quatezo_U4C;
            }
        }

        public Quatezo_GE Quatezo_QHE
        {
            get
            {
                return encryptionParamSet.Quatezo_U4C;
            }
        }

                        public Quatezo_FH ()
        {
            // These defaults hold until decoding replaces a set. Writing compares the encryption
            // set against the same string used here.
            publicKeyParamSet = new Quatezo_RG("1.2.643.2.2.36.0");
            digestParamSet = new Quatezo_RG("1.2.643.2.2.30.1");
            encryptionParamSet = new Quatezo_RG("1.2.643.2.2.31.1");
        }

                        void Quatezo_GB.Quatezo_CTC (Quatezo_FB tag, bool constructed, int index)
        {
            Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, constructed);
        }

                        /// <summary>
                        /// Child elements map to fields by position: 0 is the public key set, 1 the
                        /// digest set and 2 the encryption set. Any other index returns null.
                        /// </summary>
                        Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
        {
            switch (index)
            {
                case 0:
                    publicKeyParamSet = new Quatezo_RG();
                    return publicKeyParamSet;
                case 1:
                    digestParamSet = new Quatezo_RG();
                    return digestParamSet;
                case 2:
                    encryptionParamSet = new Quatezo_RG();
                    return encryptionParamSet;
                default:
                    return null;
            }
        }

                        void Quatezo_GB.Quatezo_D1C (byte[] data, int offset, int count)
        {
            // nothing to do
        }

                        /// <summary>
                        /// Public key and digest sets are required. The encryption set is not
                        /// checked here.
                        /// </summary>
                        void Quatezo_GB.Quatezo_I2B ()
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

                        void Quatezo_GB.Quatezo_E1C (Quatezo_LB writer)
        {
            // Write out elements in correct order.
            if (encryptionParamSet.Quatezo_U4C.Quatezo_J1C == "1.2.643.2.2.31.1")
            {
                writer.Quatezo_P2C
                (
                    publicKeyParamSet, 
                    digestParamSet
                );
            }
            else
            {
                writer.Quatezo_P2C
                (
                    publicKeyParamSet, 
                    digestParamSet, 
                    encryptionParamSet
                );
            }
        }
    }
}

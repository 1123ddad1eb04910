namespace Quatezo.Security.Cryptography.Pkcs
{
    /// <summary>
    /// One capability: a required identifier, plus optional encoded parameters.
    /// </summary>
    public class SecureMimeCapability : Quatezo_GB
    {
        Quatezo_RG identifier;
        Quatezo_DB parameters;

        internal SecureMimeCapability() {
        }

        internal SecureMimeCapability(Quatezo_GE oid)
            : this ( oid, null) {
        }

        /// <summary>
        /// A null encodedParameters leaves parameters absent, so encoding writes only the
        /// identifier.
        /// </summary>
        internal SecureMimeCapability(Quatezo_GE oid, byte[] encodedParameters) {
            identifier = new Quatezo_RG(oid);

            if (encodedParameters != null) {
                parameters = new Quatezo_DB();
                Quatezo_JB.Quatezo_A2C(parameters, encodedParameters);
            }
        }

                        internal Quatezo_GE Quatezo_U4C {
            get { return identifier.Quatezo_U4C; }
        }

        /// <summary>
        /// Returns null when the capability was built or decoded without parameters.
        /// </summary>
        public byte[] Parameters {
            get { return (parameters == null) ? null : parameters.Quatezo_J1C; }
        }

                        /// <summary>
                        /// The identifier is shared with the copy. Parameters are copied through
                        /// Quatezo_K1C, so the two copies hold separate parameter objects.
                        /// </summary>
                        internal SecureMimeCapability Quatezo_K1C() {
            SecureMimeCapability copy = new SecureMimeCapability();
            copy.identifier = identifier;
            if (parameters != null)
                copy.parameters = parameters.Quatezo_K1C();
            return copy;
        }

                        void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index) {
            Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, constructed);
        }

                        /// <summary>
                        /// Index 0 is the identifier and index 1 the parameters. Any other child
                        /// returns null.
                        /// </summary>
                        Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index) {
            switch (index) {
                case 0x00: identifier = new Quatezo_RG(); return identifier;
                case 0x01: parameters = new Quatezo_DB(); return parameters;
            }

            return null;
        }

                        void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count) {
            // nothing to do
        }

                        /// <summary>
                        /// Only the identifier is required, because parameters are optional.
                        /// </summary>
                        void Quatezo_GB.Quatezo_I2B() {
            //
            // check that the mandatory fields are present.
            //
            if (identifier == null)
                throw new System.Security.Cryptography.CryptographicException("S/MIME capability does not contain an identifier.");
        }

                        void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer) {
            //
            // write out the elements in the correct order.
            //
            if (parameters == null)
                writer.Quatezo_P2C(identifier);
            else
                writer.Quatezo_P2C(identifier, parameters);
        }
    }
}

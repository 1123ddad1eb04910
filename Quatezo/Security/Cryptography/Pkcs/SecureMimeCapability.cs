/*
 * Represents one S/MIME capability: an object identifier plus optional raw parameter bytes, read
 * and written as an ASN.1 SEQUENCE through the IAsnSerializable callbacks. The constructor that
 * takes encoded parameters deserializes them at once into a raw element. Parsing instead creates
 * the identifier and the parameter element by position as the serializer reaches them. Encoding
 * writes the parameters only when they exist.
 */
namespace Quatezo.Security.Cryptography.Pkcs
{
    public class SecureMimeCapability : IAsnSerializable
    {
        AsnObjectIdentifier identifier;
        AsnRawElement parameters;

        /// <summary>
        /// Leaves both fields null for parsing or Clone to fill in.
        /// </summary>
        internal SecureMimeCapability() {
        }

        internal SecureMimeCapability(PkcsObjectIdentifier oid)
            : this ( oid, null) {
        }

        internal SecureMimeCapability(PkcsObjectIdentifier oid, byte[] encodedParameters) {
            identifier = new AsnObjectIdentifier(oid);

            // Null means the capability has no parameters, so Parameters returns null and Encode
            // writes only the identifier.
            if (encodedParameters != null) {
                parameters = new AsnRawElement();
                AsnSerializer.Deserialize(parameters, encodedParameters);
            }
        }

                        internal PkcsObjectIdentifier Oid {
            get { return identifier.Oid; }
        }

        public byte[] Parameters {
            get { return (parameters == null) ? null : parameters.Value; }
        }

                        /// <summary>
                        /// The identifier is shared with the copy. Parameters are copied through
                        /// Clone, so the two copies hold separate parameter objects.
                        /// </summary>
                        internal SecureMimeCapability Clone() {
            SecureMimeCapability copy = new SecureMimeCapability();
            copy.identifier = identifier;
            if (parameters != null)
                copy.parameters = parameters.Clone();
            return copy;
        }

                        void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index) {
            AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
        }

                        IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index) {
            // Position 0 is the identifier and position 1 the parameters; any further element
            // yields null.
            switch (index) {
                case 0x00: identifier = new AsnObjectIdentifier(); return identifier;
                case 0x01: parameters = new AsnRawElement(); return parameters;
            }

            return null;
        }

                        void IAsnSerializable.Decode(byte[] data, int offset, int count) {
            // nothing to do
        }

                        void IAsnSerializable.ProcessElements() {
            //
            // check that the mandatory fields are present.
            //
            if (identifier == null)
                throw new System.Security.Cryptography.CryptographicException("S/MIME capability does not contain an identifier.");
        }

                        void IAsnSerializable.Encode(AsnEncodingContext writer) {
            //
            // write out the elements in the correct order.
            //
            if (parameters == null)
                writer.EncodeValues(identifier);
            else
                writer.EncodeValues(identifier, parameters);
        }
    }
}

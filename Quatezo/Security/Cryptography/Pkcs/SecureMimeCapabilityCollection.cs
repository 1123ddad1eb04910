/*
 * Holds a sequence of S/MIME capabilities on top of SetOf, tagged as an ASN.1 SEQUENCE, with typed
 * indexers and null-checked Add and Remove.
 */
using System;
namespace Quatezo.Security.Cryptography.Pkcs
{
    internal class SecureMimeCapabilityCollection : SetOf, IAsnSerializable
    {
        internal SecureMimeCapabilityCollection() : base(AsnTag.Sequence) {
        }

        /// <summary>
        /// Every element met while parsing becomes a new empty capability, which is added to the
        /// collection and then returned to be filled, so items keep the order they are read in.
        /// </summary>
        IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index) {
            IAsnSerializable capability = new SecureMimeCapability();
            base.Add(capability);
            return capability;
        }

        public SecureMimeCapability this[int index] {
            get { return (SecureMimeCapability)base[index]; }
            set {
                if (value == null)
                    throw new ArgumentNullException("value");
                base[index] = value;
            }
        }

        /// <summary>
        /// Compares the dotted identifier strings exactly and returns the first match, or null when
        /// none matches.
        /// </summary>
        public SecureMimeCapability this[string oid] {
            get {
                if (oid == null)
                    throw new ArgumentNullException("oid");

                foreach (SecureMimeCapability capability in this) {
                    if (capability.Oid.Value == oid)
                        return capability;
                }

                return null;
            }
        }

        public void Add(SecureMimeCapability capability) {
            if (capability == null)
                throw new ArgumentNullException("capability");
            base.Add(capability);
        }

        public void Remove(SecureMimeCapability capability) {
            if (capability == null)
                throw new ArgumentNullException("capability");
            base.Remove(capability);
        }
    }
}

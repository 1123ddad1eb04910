using System;
namespace Quatezo.Security.Cryptography.Pkcs
{
    /// <summary>
    /// List of capabilities. Every element is added as a SecureMimeCapability.
    /// </summary>
    internal class Quatezo_IH : SetOf, IAsnSerializable
    {
        internal Quatezo_IH() : base(AsnTag.M) {
        }

        /// <summary>
        /// Every child becomes a new capability, whatever its index. It is appended before its
        /// contents are parsed.
        /// </summary>
        IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index) {
            IAsnSerializable capability = new SecureMimeCapability();
            base.Add(capability);
            return capability;
        }

        public SecureMimeCapability this[int index] {
            get { return (SecureMimeCapability)base[index]; }
            // Null entries are rejected so that every element stays castable and can be
            // dereferenced.
            set {
                if (value == null)
                    throw new ArgumentNullException("value");
                base[index] = value;
            }
        }

        /// <summary>
        /// Linear search by identifier string. It returns the first match, or null when nothing
        /// matches.
        /// </summary>
        public SecureMimeCapability this[string oid] {
            get {
                if (oid == null)
                    throw new ArgumentNullException("oid");

                foreach (SecureMimeCapability capability in this) {
                    if (capability.Quatezo_U4C.Value == oid)
                        return capability;
                }

                return null;
            }
        }

        public void Quatezo_L5C(SecureMimeCapability capability) {
            if (capability == null)
                throw new ArgumentNullException("capability");
            base.Add(capability);
        }

        public void Quatezo_TAD(SecureMimeCapability capability) {
            if (capability == null)
                throw new ArgumentNullException("capability");
            base.Remove(capability);
        }

        /// <summary>
        /// Typed form of CopyTo. The array must have room from index onwards.
        /// </summary>
        public void Quatezo_YYC(SecureMimeCapability[] array, int index) {
            CopyTo(array, index);
        }
    }
}

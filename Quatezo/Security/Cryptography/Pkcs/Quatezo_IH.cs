using System;
namespace Quatezo.Security.Cryptography.Pkcs
{
    /// <summary>
    /// List of capabilities. Every element is added as a SecureMimeCapability.
    /// </summary>
    internal class Quatezo_IH : Quatezo_QF, Quatezo_GB
    {
        internal Quatezo_IH() : base(Quatezo_FB.M) {
        }

        /// <summary>
        /// Every child becomes a new capability, whatever its index. It is appended before its
        /// contents are parsed.
        /// </summary>
        Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index) {
            Quatezo_GB capability = new SecureMimeCapability();
            base.Quatezo_L5C(capability);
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
                    if (capability.Quatezo_U4C.Quatezo_J1C == oid)
                        return capability;
                }

                return null;
            }
        }

        public void Quatezo_L5C(SecureMimeCapability capability) {
            if (capability == null)
                throw new ArgumentNullException("capability");
            base.Quatezo_L5C(capability);
        }

        public void Quatezo_TAD(SecureMimeCapability capability) {
            if (capability == null)
                throw new ArgumentNullException("capability");
            base.Quatezo_TAD(capability);
        }

        /// <summary>
        /// Typed form of CopyTo. The array must have room from index onwards.
        /// </summary>
        public void Quatezo_YYC(SecureMimeCapability[] array, int index) {
            CopyTo(array, index);
        }
    }
}
